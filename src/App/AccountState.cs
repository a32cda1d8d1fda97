/*
 * Per-account state containers that BotBase holds, one instance of each per account. GameTarget
 * links an account to its client: the account's reader thread copies the client's ring into
 * _RingRef, and each packet handler reads from tempNewPacket. The handlers then fill MonsterList,
 * InventoryInfo, PartyInfo and BocCollection by id. The account's AI thread runs routines on the
 * same objects. BotSettings.AIWhileLoop is the flag that keeps both of the account's threads
 * running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Automation;
using Native;

namespace App
{
    public class BotSettings
    {
        public BotBase.AIMode2 AIMode;
        /// <summary>
        /// Both the reader loop and the AI loop run only while this is true and
        /// MemoryReader.Exiting is false. ResetAccount clears it and then joins both threads.
        /// Setting it true again does not revive stopped threads, because only StartThreads
        /// launches new ones.
        /// </summary>
        public bool AIWhileLoop;
        public string AcBaPhai = "";
        public long AcBaPhaiStamp;
        public float CenterX;
        public float CenterY;
        public bool ChatAlert;
        public bool FixLoiCuongChe;
        /// <summary>
        /// The map ids here default to -1, the value GetMapIndex returns for a name missing from
        /// the game data, so -1 reads as no map.
        /// </summary>
        public int HealMapID = -1;
        /// <summary>
        /// Each ItemToUse keeps its own DelaySeconds and LastUseStamp.
        /// </summary>
        public NotifyingList<ItemToUse> ListItemToUse = new NotifyingList<ItemToUse>();
        public int MapID = -1;
        public int SavedMapID = -1;
        public float SavedPosX;
        public float SavedPosY;
        /// <summary>
        /// Each SkillEntry wraps its own SkillInfo with an enable flag, a delay in seconds and the
        /// stamp of its last use.
        /// </summary>
        public NotifyingList<SkillEntry> SkillBuffList = new NotifyingList<SkillEntry>();
        public NotifyingList<SkillEntry> SkillPKList = new NotifyingList<SkillEntry>();
        public NotifyingList<SkillEntry> SkillPlayList = new NotifyingList<SkillEntry>();
        public int TKCLeftX;
        public int TKCLeftY;
        public int TKCRightX;
        public int TKCRightY;
        public int cboBaoRuongMap;
        public string cboCheDoDTD = "";
        public int cboCheDoMap;
        public string cboCheDoXong = "";
        public string cboItemCheDo = "";
        public bool cboItemTuHuy;
        /// <summary>
        /// Unlike the string fields above, these two have no initializer and start null, so they
        /// need a null check before use.
        /// </summary>
        public string cboLocDuoc;
        public string cboQ12Xong;
        public bool cboxAutoChat;
        public bool cboxBRTLC;
        public bool cboxBRXaPhu;
        public bool cboxBuffHoTroOnOff;
        public bool cboxCanX2;
        public bool cboxCanX4;
        public bool cboxChatSavedMsg;
        public bool cboxChoParty;
        public bool cboxDongMon;
        public bool cboxFullThungVE;
        public bool cboxGiuVuKhi;
        public bool cboxHelpChat;
        public bool cboxLKTuNhanNV;
        public bool cboxLuyenKimCham;
        public bool cboxNMBuff;
        public bool cboxNMUutienboc;
        public bool cboxNhanHop;
        public bool cboxNhatHop;
        public bool cboxNhatTuyetDungIm;
        public bool cboxPetList;
        public bool cboxPhuQuaLD;
        public bool cboxSkillOnOff;
        public bool cboxTADungPhu;
        public bool cboxTAHoiPhuc;
        public bool cboxTANhanNV;
        public bool cboxTAXaPhu;
        public bool cboxTheoSau;
        public bool cboxThuHoachHoaChinhMinh;
        public bool cboxTuMuaBan;
        public bool cboxTuNhatVatPham;
        public bool cboxTuUpLevel;
        public bool cboxVeThanhHetBNM;
        public bool cboxVeThanhHetMau;
        public bool cboxVeThanhHetThucAn;
        public bool cboxVutDoKhiFull;
        public bool cboxXDHoiMau;
        public bool cboxXDXaPhu;
        public bool menuTestGame;
        public int numBHDBanKinh;
        public int numCheDoAmount;
        public int numCheDoChiSo;
        public int numCheDoDong;
        public int numCheDoSLmua;
        public int numCheDoSao;
        public int numVeThanhHP;
        public int numVeThanhMP;
    }

    public class BotFlags
    {
        public int BlockChatMinutes;
        public long BlockChatStamp;
        /// <summary>
        /// HandleChatMessage stores the account's own chat line only while this is false, then sets
        /// it. Later lines are ignored until something clears it again.
        /// </summary>
        public bool ChatRecorded;
        public bool DatLichFlag;
        public bool HotkeyFlag;
        public long InGameFinishLoadingStamp;
        public int InGameStatus;
        public bool IsBlockedChat;
        public bool IsInGame;
        public int MapID_Saved = -1;
        public bool NeedAutoLogin;
        public long NoTrongHoaBonHoaStamp;
        public bool Q1UuTien;
        public long TLCStamp;
        public int YTOCounter;
        public int dosomethingCounter;
        public int dosomethingFlag;
        public long dungphuStamp;
        public int fullQCounter;
        public long nhanQstamp;
        public int phubanFlag;
        public float posX_Saved;
        public float posY_Saved;
        public bool sotquaiQ1;
        public bool waitMsgBox;
        public long xongQstamp;
        public bool xonglinhQ1;
        public Dictionary<int, long> CooldownStamps = new Dictionary<int, long>();
    }

    public class GameTarget
    {
        public bool HasException;
        /// <summary>
        /// AttachClient copies this from the client. The reader loop and PostAction look the client
        /// up by this id on every pass, so once the client is gone nothing is copied or sent.
        /// </summary>
        public int ProcessID;
        /// <summary>
        /// This size and _RingRef's length both come from GameClient.RingSize. CopyClientRing
        /// copies client.Ring.Length bytes into _RingRef, so the copy throws if the destination is
        /// shorter.
        /// </summary>
        public int RingPacketSize = Native.GameClient.RingSize;
        public int SubVersion;
        public int VersionNum;
        /// <summary>
        /// ByteReader.ReadUInt16 wraps its second byte to index 0. A 16-bit field that starts at
        /// the last byte takes that byte as its low part and byte 0 as its high part.
        /// </summary>
        public byte[] _RingRef = new byte[Native.GameClient.RingSize];
        /// <summary>
        /// UpdateBufferEmptyFlag sets this when PacketWriteIndex &lt;= PacketReadIndex. For
        /// example, write 120 and read 120 gives true, while write 130 and read 120 gives false.
        /// </summary>
        public bool bufferEmpty;
        /// <summary>
        /// A packet has its opcode at 0, its length at 2 and its body from 6. That leaves at most
        /// 4090 body bytes; LoadCaptchaImage's copy throws on a larger bodyLength.
        /// </summary>
        public byte[] tempNewPacket = new byte[4096];
    }

    public class InventoryInfo
    {
        /// <summary>
        /// All slots are created up front, so UpdateInventoryFromPacket can write straight into
        /// AllItems[slot] with no null check. Valid slot bytes are 0 to 89.
        /// </summary>
        public InventoryItem[] AllItems = NewSlots();

        /// <summary>
        /// Builds 90 distinct InventoryItem objects, one per slot, so no two slots share an
        /// instance.
        /// </summary>
        private static InventoryItem[] NewSlots()
        {
            InventoryItem[] slots = new InventoryItem[90];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = new InventoryItem();
            }
            return slots;
        }
    }

    public class MonsterList
    {
        /// <summary>
        /// UpdateMonsterInfo adds a monster or updates it by ID. HandleCombatPacket sets its
        /// HPPercent. RemoveObject drops it on leave or disappear packets.
        /// </summary>
        public List<Monster> AllQuai = new List<Monster>();
        public List<int> FirstAttackArray = new List<int>();
        /// <summary>
        /// HandleCombatPacket updates this when a hit's id equals TargetID. A hit on the account
        /// itself returns before this check.
        /// </summary>
        public float TargetHPPercent;
        public int TargetID;
        public List<int> noAttackArray = new List<int>();
    }

    public class PartyInfo
    {
        public List<PartyMember> AllMembers = new List<PartyMember>();
        /// <summary>
        /// SetParty and the join handler keep this equal to AllMembers.Count. An invite yields 2,
        /// for the leader plus the account's own DatabaseID.
        /// </summary>
        public int PartyNumbers;
    }

    public class PartyMember
    {
        /// <summary>
        /// The join handler compares this id to skip members already in the list.
        /// </summary>
        public int DatabaseID;
    }

    public class PetInfo
    {
        public int ActivePetID;
        public string AlwaysActivePetName = "";
    }

    public class SkillBook
    {
        public List<SkillInfo> AllSkills = new List<SkillInfo>();
        public List<BufferedSkill> SkillBuffer = new List<BufferedSkill>();
        public List<SkillDelayInfo> SkillDelays = new List<SkillDelayInfo>();
    }

    public class SkillDelayInfo
    {
        public int RageRequired;
        public int SkillDelay;
        public int SkillID;
    }

    public class SkillInfo
    {
        /// <summary>
        /// Starts at -1, which is not a valid list index.
        /// </summary>
        public int DelayIndex = -1;
        public int ID;
        public string Name;
        public int RageRequired;
        public int SkillDelay;
        public int Special;
    }

    public class BocCollection
    {
        /// <summary>
        /// ParseBocItems adds a bag only if its BocID is new. RemoveObject removes bags and
        /// monsters by the same id, so a shared id drops both.
        /// </summary>
        public List<Boc> AllBocs = new List<Boc>();
    }
}
