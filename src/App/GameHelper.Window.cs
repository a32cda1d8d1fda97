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

        public static void ShowAccountMessage(string text, QuestBot auto, params object[] args)
        {
            Log(text, auto, args);
        }

        public static void ShowMessage(string text, QuestBot account)
        {
            Log(text, account);
        }
    }
}
