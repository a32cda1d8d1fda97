using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    /// <summary>
    /// Helpers that the whole program shares: distances, the log and the account notices.
    /// </summary>
    public static partial class GameHelper
    {
        /// <summary>
        /// The program's log, oldest line first.
        /// </summary>
        public static readonly List<string> LogLines = new List<string>();

        /// <summary>
        /// Distance in map tiles between two points.
        /// </summary>
        public static double MyDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        /// <summary>
        /// Writes one log line for an account (or for the program when account is null). The
        /// arguments fill the text's {0}, {1}... places; a text without them is written as it is.
        /// </summary>
        public static void Log(string text, QuestBot account, params object[] args)
        {
            string line = text ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    line = string.Format(line, args);
                }
                catch (FormatException)
                {
                    line = line + " " + string.Join(" ", args);
                }
            }
            if (account != null && account.Myself != null)
            {
                line = account.Myself.Name + ": " + line;
            }
            line = DateTime.Now.ToString("HH:mm:ss") + " " + line;
            lock (LogLines)
            {
                LogLines.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
