using System;
using Automation;
using SydeDex;

namespace App.Core
{
    public partial class MemoryReader
    {
        public static void CheckMoveStuck(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void HandleChatMessage(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void HandleCombatPacket(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void HandlePacket(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void LoadCaptchaImage(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void ParseBocItems(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void ParseNpcShop(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void ParsePartyInvite(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void ParsePartyRequest(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void ParsePartyRequestAlt(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void RemoveDisappearedObjects(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void RemoveObjectOnLeave(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void SetCaptchaTimeout(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void SetPartyFollowFlag(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void UpdateInventoryFromPacket(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void UpdateMonsterInfo(QuestBot w, int wORD2, int trueSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }
    }
}
