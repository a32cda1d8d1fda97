using System;
using Automation;
using SydeDex;

namespace App.Core
{
    public partial class MemoryReader
    {
        public static bool Exiting;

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
