using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        /// <summary>
        /// The n-th line of a text (1-based), as a chat message carries one line; blank when the
        /// text has fewer lines.
        /// </summary>
        public static string GetLine(string message, int line)
        {
            string[] lines = (message ?? string.Empty).Split('\n');
            return line >= 1 && line <= lines.Length ? lines[line - 1].TrimEnd('\r') : string.Empty;
        }

        /// <summary>
        /// The map's name in the game data (frmLogin.MyBases), or its id when the data lacks it.
        /// </summary>
        public static string GetMapName(int mapId)
        {
            MapBase map = frmLogin.MyBases.Find(m => m.MapID == mapId);
            return map != null ? map.Name : mapId.ToString();
        }

        /// <summary>
        /// The id of the map with this name in the game data; -1 when none has it.
        /// </summary>
        public static int GetMapIndex(string text)
        {
            MapBase map = frmLogin.MyBases.Find(m => m.Name == text);
            return map != null ? map.MapID : -1;
        }

        /// <summary>
        /// The guild's building map is the walled map that the routines enter.
        /// </summary>
        public static bool IsFortressMap(int mapID)
        {
            return IsHangsu(mapID);
        }

        /// <summary>
        /// The building map: the routines give it the id 5001, and NavigateToBuildingMap takes
        /// the character in.
        /// </summary>
        public static bool IsHangsu(int mapID)
        {
            return mapID == 5001;
        }

        /// <summary>
        /// Starts the account's quest over: the step and the quest text given, no quest target.
        /// </summary>
        public static void ResetQuestInfo(QuestBot auto, int questStep, string questInfo)
        {
            auto.Myself.QuestStep = questStep;
            auto.Myself.QuestInfo = questInfo;
            auto.Myself.QuestInfoHex = questInfo;
            auto.Myself.NhiemVuMapID = -1;
            auto.Myself.NhiemVuPosX = 0;
            auto.Myself.NhiemVuPosY = 0;
        }

        /// <summary>
        /// A map that the routines handle on their own, where no return to town or trip to town
        /// starts: the building map, or a restricted map that the account stands on.
        /// </summary>
        public static bool IsMapCauHon(int mapID, QuestBot account)
        {
            return IsHangsu(mapID) || (account != null && account.Myself.MapID == mapID && account.IsInRestrictedMap());
        }

        /// <summary>
        /// The account's client layout: sub-version 10 has towns of its own, whose vendors and
        /// forges stand elsewhere.
        /// </summary>
        public static int GetSubVersion(QuestBot account)
        {
            return account.Target.SubVersion;
        }
    }
}
