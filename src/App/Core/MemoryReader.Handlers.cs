using System;
using System.Collections.Generic;
using Automation;
using Native;
using SydeDex;

namespace App.Core
{
    /// <summary>
    /// The packet handlers. Each reads its packet from Target.tempNewPacket, already copied and
    /// decrypted, where the opcode is at 0, the body length at 2 and the body starts at 6. Each
    /// layout gives its fields' offsets in that buffer. A text field is a length byte followed
    /// by that many bytes; an id is a little-endian int, a coordinate a 16-bit value.
    /// </summary>
    public partial class MemoryReader
    {
        /// <summary>Captcha image (login): the whole body is the image.</summary>
        public static class CaptchaImagePacket { public const int Image = 6; }
        /// <summary>One inventory slot: its index, item id, count and name, then the item's kind after the name.</summary>
        public static class InventoryPacket { public const int Slot = 6, ItemID = 7, Count = 11, Name = 13; }
        /// <summary>The party's members, leader first: a count byte, then the ids.</summary>
        public static class PartyListPacket { public const int Count = 6, Members = 7; }
        /// <summary>A member joined the party.</summary>
        public static class PartyJoinPacket { public const int Member = 6; }
        /// <summary>The account joined a party on its leader's invitation.</summary>
        public static class PartyInvitePacket { public const int Leader = 6; }
        /// <summary>Whether the account follows its party (0: no).</summary>
        public static class PartyFollowPacket { public const int Flag = 6; }
        /// <summary>A monster in sight: id, position, HP percent, name.</summary>
        public static class MonsterPacket { public const int ID = 6, PosX = 10, PosY = 12, HP = 14, Name = 15; }
        /// <summary>A move that the server stopped: the position it keeps the character at.</summary>
        public static class MoveStuckPacket { public const int PosX = 6, PosY = 8; }
        /// <summary>Objects gone from sight: a count byte, then the ids.</summary>
        public static class DisappearPacket { public const int Count = 6, IDs = 7; }
        /// <summary>One object left the map.</summary>
        public static class LeavePacket { public const int ID = 6; }
        /// <summary>Bags on the ground: a count byte, then per bag its id and its 16-bit type.</summary>
        public static class BocPacket { public const int Count = 6, Bocs = 7, BocSize = 6; }
        /// <summary>A message to the account: the whole body is its text.</summary>
        public static class MessagePacket { public const int Text = 6; }
        /// <summary>A unit's HP after a hit: id and HP percent.</summary>
        public static class CombatPacket { public const int ID = 6, HP = 10; }
        /// <summary>An NPC shop's goods: a count byte, then the item ids.</summary>
        public static class NpcShopPacket { public const int Count = 6, Items = 7; }
        /// <summary>Seconds left to answer the captcha.</summary>
        public static class CaptchaTimePacket { public const int Seconds = 6; }
        /// <summary>A chat line: the sender's name, then the text right after it.</summary>
        public static class ChatPacket { public const int Name = 6; }

        private static string ReadText(byte[] packet, int offset)
        {
            return GameHelper.BytesToString(packet, offset + 1, packet[offset]);
        }

        private static List<int> ReadIds(byte[] packet, int countOffset, int firstOffset)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < packet[countOffset]; i++)
            {
                ids.Add(BitConverter.ToInt32(packet, firstOffset + i * 4));
            }
            return ids;
        }

        private static void RemoveObject(QuestBot account, int id)
        {
            account.MyQuai.AllQuai.RemoveAll(m => m.ID == id);
            account.MyBoc.AllBocs.RemoveAll(b => b.BocID == id);
        }

        private static void SetParty(QuestBot account, List<int> ids)
        {
            account.MyParty.AllMembers.Clear();
            foreach (int id in ids)
            {
                account.MyParty.AllMembers.Add(new PartyMember { DatabaseID = id });
            }
            account.MyParty.PartyNumbers = account.MyParty.AllMembers.Count;
        }

        public static void CheckMoveStuck(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            account.Myself.PosX = ByteReader.ReadUInt16(p, MoveStuckPacket.PosX);
            account.Myself.PosY = ByteReader.ReadUInt16(p, MoveStuckPacket.PosY);
        }

        /// <summary>
        /// Records the account's own next chat line, unless one is recorded already.
        /// </summary>
        public static void HandleChatMessage(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            string name = ReadText(p, ChatPacket.Name);
            if (!account.MyFlag.ChatRecorded && name == account.Myself.Name)
            {
                account.Myself.ChatRecordedMessage = ReadText(p, ChatPacket.Name + 1 + p[ChatPacket.Name]);
                account.MyFlag.ChatRecorded = true;
            }
        }

        public static void HandleCombatPacket(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            int id = BitConverter.ToInt32(p, CombatPacket.ID);
            float hp = p[CombatPacket.HP];
            if (id == account.Myself.ID)
            {
                account.Myself.HPPercent = hp;
                return;
            }
            if (id == account.MyQuai.TargetID)
            {
                account.MyQuai.TargetHPPercent = hp;
            }
            Monster monster = account.MyQuai.AllQuai.Find(m => m.ID == id);
            if (monster != null)
            {
                monster.HPPercent = hp;
            }
        }

        public static void HandlePacket(QuestBot account, int bodyLength, int trueSize)
        {
            account.Myself.PacketMsg = GameHelper.BytesToString(account.Target.tempNewPacket, MessagePacket.Text, bodyLength);
        }

        public static void LoadCaptchaImage(QuestBot account, int bodyLength, int trueSize)
        {
            account.CaptchaImage = new byte[bodyLength];
            Array.Copy(account.Target.tempNewPacket, CaptchaImagePacket.Image, account.CaptchaImage, 0, bodyLength);
        }

        public static void ParseBocItems(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            for (int i = 0; i < p[BocPacket.Count]; i++)
            {
                int at = BocPacket.Bocs + i * BocPacket.BocSize;
                int id = BitConverter.ToInt32(p, at);
                if (!account.MyBoc.AllBocs.Exists(b => b.BocID == id))
                {
                    account.MyBoc.AllBocs.Add(new Boc { BocID = id, BocType = ByteReader.ReadUInt16(p, at + 4) });
                }
            }
        }

        public static void ParseNpcShop(QuestBot account, int bodyLength, int trueSize)
        {
            account.NpcShopItems = ReadIds(account.Target.tempNewPacket, NpcShopPacket.Count, NpcShopPacket.Items);
        }

        public static void ParsePartyInvite(QuestBot account, int bodyLength, int trueSize)
        {
            SetParty(account, new List<int> { BitConverter.ToInt32(account.Target.tempNewPacket, PartyInvitePacket.Leader), account.Myself.DatabaseID });
        }

        public static void ParsePartyRequest(QuestBot account, int bodyLength, int trueSize)
        {
            SetParty(account, ReadIds(account.Target.tempNewPacket, PartyListPacket.Count, PartyListPacket.Members));
        }

        public static void ParsePartyRequestAlt(QuestBot account, int bodyLength, int trueSize)
        {
            int id = BitConverter.ToInt32(account.Target.tempNewPacket, PartyJoinPacket.Member);
            if (!account.MyParty.AllMembers.Exists(m => m.DatabaseID == id))
            {
                account.MyParty.AllMembers.Add(new PartyMember { DatabaseID = id });
                account.MyParty.PartyNumbers = account.MyParty.AllMembers.Count;
            }
        }

        public static void RemoveDisappearedObjects(QuestBot account, int bodyLength, int trueSize)
        {
            foreach (int id in ReadIds(account.Target.tempNewPacket, DisappearPacket.Count, DisappearPacket.IDs))
            {
                RemoveObject(account, id);
            }
        }

        public static void RemoveObjectOnLeave(QuestBot account, int bodyLength, int trueSize)
        {
            RemoveObject(account, BitConverter.ToInt32(account.Target.tempNewPacket, LeavePacket.ID));
        }

        public static void SetCaptchaTimeout(QuestBot account, int bodyLength, int trueSize)
        {
            account.Myself.CaptchaRemaining = ByteReader.ReadUInt16(account.Target.tempNewPacket, CaptchaTimePacket.Seconds);
        }

        public static void SetPartyFollowFlag(QuestBot account, int bodyLength, int trueSize)
        {
            account.Myself.IsPartyFollowed = account.Target.tempNewPacket[PartyFollowPacket.Flag];
        }

        public static void UpdateInventoryFromPacket(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            InventoryItem item = account.MyInventory.AllItems[p[InventoryPacket.Slot]];
            item.ItemID = BitConverter.ToInt32(p, InventoryPacket.ItemID);
            item.ItemCount = ByteReader.ReadUInt16(p, InventoryPacket.Count);
            item.ItemName = ReadText(p, InventoryPacket.Name);
            item.ItemType = ReadText(p, InventoryPacket.Name + 1 + p[InventoryPacket.Name]);
        }

        public static void UpdateMonsterInfo(QuestBot account, int bodyLength, int trueSize)
        {
            byte[] p = account.Target.tempNewPacket;
            int id = BitConverter.ToInt32(p, MonsterPacket.ID);
            Monster monster = account.MyQuai.AllQuai.Find(m => m.ID == id);
            if (monster == null)
            {
                monster = new Monster { ID = id };
                account.MyQuai.AllQuai.Add(monster);
            }
            monster.PosX = ByteReader.ReadUInt16(p, MonsterPacket.PosX);
            monster.PosY = ByteReader.ReadUInt16(p, MonsterPacket.PosY);
            monster.HPPercent = p[MonsterPacket.HP];
            monster.Name = ReadText(p, MonsterPacket.Name);
        }
    }
}
