using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        public static bool XemThoiHan()
        {
            throw new NotImplementedException("Licence server and session");
        }

        public static void a(bool arg0)
        {
            throw new NotImplementedException("Licence server and session");
        }

        public static void d(string myBaseJson)
        {
            throw new NotImplementedException("Licence server and session");
        }

        /// <summary>
        /// Shows a notice with a title on the main window for durationMs, and logs it.
        /// </summary>
        public static void A(string title, string text, QuestBot account, int durationMs, params object[] args)
        {
            throw new NotImplementedException("Licence server and session");
        }
    }
}
