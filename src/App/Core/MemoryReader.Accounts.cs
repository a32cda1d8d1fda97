using System;
using Automation;
using SydeDex;

namespace App.Core
{
    public partial class MemoryReader
    {
        public static bool Exiting;

        /// <summary>
        /// Makes an account of a running client: a QuestBot bound to it, added to the account
        /// list with its AI thread started and its row shown. Returns the new account.
        /// </summary>
        public static QuestBot AttachClient(Native.GameClient client)
        {
            throw new NotImplementedException("Game client and accounts");
        }

        public static void ResetAccount(int i, bool arg1, bool arg2)
        {
            throw new NotImplementedException("Game client and accounts");
        }

        public static void UpdateBufferEmptyFlag(QuestBot w)
        {
            throw new NotImplementedException("Game client and accounts");
        }
    }
}
