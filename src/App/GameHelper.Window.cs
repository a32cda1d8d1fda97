using System;
using System.Collections.Generic;
using Automation;
using Localization;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        /// <summary>
        /// True when the licence server granted crafting slots to the session's account.
        /// </summary>
        public static bool HasCheDoAccess()
        {
            return frmLogin.GAuto.Settings.Account.MyLicense.GetLimit(StringTable.CheDoLicenseKey()) > 0;
        }

        /// <summary>
        /// True while a live session lets the licence server count the slots in use.
        /// </summary>
        public static bool IsRemoteCheckActive()
        {
            return SessionManager.HasActiveSession && !SessionManager.IsRevoked;
        }

        public static void ShowAccountMessage(string langCheDoAdded, QuestBot auto, params object[] args)
        {
            A(langCheDoAdded, auto, args);
        }

        public static void ShowAccountMessage(string langCheDoWarning1, string langCheDoWarning2, QuestBot auto, int arg3)
        {
            A(langCheDoWarning1, langCheDoWarning2, auto, arg3);
        }

        public static void ShowMessage(string langHashFileDel, QuestBot arg1)
        {
            A(langHashFileDel, arg1);
        }
    }
}
