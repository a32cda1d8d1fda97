/*
 * Defines the account type. It gathers the per-account parts that the packet handlers fill and the
 * routines read, plus enums that settings use. BocList and Pets return the same objects as MyBoc
 * and MyPet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Automation;

namespace App
{
    /// <summary>
    /// One game account: the state that the automation reads and the packet handlers fill.
    /// </summary>
    public class BotBase
    {
        public enum PlayerStatus { IDLE, GOGOGO, VETHANH, MOVE_LONG_PATH }
        public enum AIMode2 { DANHQUANHDIEM, NHIEMVU, THUONGNHAN, KHAIKHOANG_HAIDUOC }
        public enum AppMode3 { Lite, Pro }
        public enum Sect { THIENLONG, THIENSON, VODANG, NGAMI, CAIBANG, DUONGMON, MINHGIAO, TINHTUC, TIEUDAO, MODUNG, QUYCOC, KHONGLO }
        public enum ItemSourceKind { 不明, Đồ_Chế }

        public LoginProfile AutoProfile;
        /// <summary>
        /// Returns the MyBoc object itself, not a copy.
        /// </summary>
        public BocCollection BocList { get { return this.MyBoc; } }
        /// <summary>
        /// While this is false, the AI thread keeps looping but skips the routines.
        /// </summary>
        public bool IsAIEnabled;
        public BocCollection MyBoc = new BocCollection();
        public BotFlags MyFlag = new BotFlags();
        public InventoryInfo MyInventory = new InventoryInfo();
        public PartyInfo MyParty = new PartyInfo();
        public PetInfo MyPet = new PetInfo();
        public MonsterList MyQuai = new MonsterList();
        /// <summary>
        /// Unlike the other parts, this has no initializer and stays null until it is assigned.
        /// </summary>
        public PlayerState Myself;
        public SkillBook MySkills = new SkillBook();
        public PetInfo Pets { get { return this.MyPet; } }
        public BotSettings Settings = new BotSettings();
        public GameTarget Target = new GameTarget();
    }
}
