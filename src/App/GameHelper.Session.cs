using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Core;
using Automation;
using Newtonsoft.Json;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        /// <summary>
        /// True while PRO time is left.
        /// </summary>
        public static bool XemThoiHan()
        {
            return SessionManager.HasValidPro();
        }

        /// <summary>
        /// Ends the program: the automation stops and every window closes.
        /// </summary>
        public static void ExitProgram(bool arg0)
        {
            MemoryReader.Exiting = true;
            Application.Exit();
        }

        /// <summary>
        /// Loads the bases of the session's bundle into frmLogin.MyBases: a JSON list of maps, each
        /// {"MapID", "Name", "Links": [gates as AutoPathEntry]}.
        /// </summary>
        public static void LoadMapBases(string myBaseJson)
        {
            List<MapBase> bases = JsonConvert.DeserializeObject<List<MapBase>>(myBaseJson ?? "");
            frmLogin.MyBases.Clear();
            if (bases != null)
            {
                frmLogin.MyBases.AddRange(bases);
            }
        }

        /// <summary>
        /// Shows a notice (its text, then its title) on the main window for durationMs, and logs it.
        /// </summary>
        public static void ShowAccountMessage(string text, string title, QuestBot account, int durationMs, params object[] args)
        {
            string body = (args != null && args.Length > 0) ? text + " " + string.Join(" ", args) : text;
            frmMain mainForm = frmMain.frmMainInstance;
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.ShowNotice(title, body, durationMs);
            }
            Log(title + ": " + body, account);
        }
    }
}
