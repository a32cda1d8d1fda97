using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        public static string B(string message, int arg1)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static string F(int mapId)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static int GetMapIndex(string text)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool IsFortressMap(int mapID)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool IsHangsu(int mapID)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool IsMapCauHon(int longMoveMapID, QuestBot arg1)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool O()
        {
            throw new NotImplementedException("Automation routines");
        }

        public static void ResetQuestInfo(QuestBot auto, int arg1, string arg2)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool e(int mapID)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool n()
        {
            throw new NotImplementedException("Automation routines");
        }

        public static bool a(int mapID, QuestBot arg1)
        {
            throw new NotImplementedException("Automation routines");
        }

        public static int d(QuestBot arg0)
        {
            throw new NotImplementedException("Automation routines");
        }
    }
}
