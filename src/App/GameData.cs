/*
 * Defines plain records of game data: monsters, bags, path and gate entries, skills, login
 * profiles, price packages and maps. Packet handlers, routines and the licence-server data fill
 * them. NotifyingList is a List with an AddItem method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Automation;

namespace App
{
    public class Monster
    {
        public string DanhHieu;
        public float HPPercent;
        public int ID;
        public int IsBossValue;
        public int Level;
        public string Name;
        public float PosX;
        public float PosY;
    }

    public class Boc
    {
        public int BocID;
        /// <summary>
        /// ParseBocItems reads this as a 16-bit value, in the range 0 to 65535.
        /// </summary>
        public int BocType;
    }

    public class PathPoint
    {
        public int PosX;
        public int PosY;
    }

    public class AutoPathEntry
    {
        public int GatePosX;
        public int GatePosY;
        public GateKind GateType;
        public int MapID;
        public int NPCMenuIndex_1;
        public int NPCMenuIndex_2;
        public int NPCMenuIndex_3;
        public int NPCMenuTypeID_1;
        public int NPCMenuTypeID_2;
        public int NPCMenuTypeID_3;
        public int NPC_ID;
        public int TempToX;
        public int TempToY;

        /// <summary>
        /// MemberwiseClone is a shallow copy, but every field is an int or an enum, so the copy
        /// shares nothing with the source.
        /// </summary>
        public AutoPathEntry Copy()
        {
            return (AutoPathEntry)this.MemberwiseClone();
        }
    }

    public class BufferedSkill
    {
        public bool Packet;
        public int PosX;
        public int PosY;
        public int SkillID;
        public int TargetID;
        public bool isBuff;
    }

    public class SkillEntry
    {
        public bool IsEnabled;
        public long LastPlayTimeStamp;
        public int SkillDelayInSecond;
        /// <summary>
        /// Every entry gets its own SkillInfo, so SkillItem is never null by default and its
        /// DelayIndex starts at -1.
        /// </summary>
        public SkillInfo SkillItem = new SkillInfo();
    }

    public class ItemToUse
    {
        public int DelaySeconds;
        public string Name;
        public long LastUseStamp;
    }

    public class LoginProfile
    {
        public bool InvalidPassword;
        public bool IsHandled;
        public string NPH;
        public bool NeedHandle;
        public string Server;
        public string Username;
        public string Password;
    }

    public class PackageEntry
    {
        public string Desc;
        public string Key;
        public double Price;
        public int Slot;
        public int SlotCount;
        public string SlotCountUnit;
        public string SlotUnit;
        public string TimeUnitShort;
    }

    public class ScriptStep
    {
    }

    public enum CharacterType { NUKER }

    public enum GateKind { Portal, Run }

    /// <summary>
    /// A list whose changes the main window tells the account about through its callbacks.
    /// </summary>
    public class NotifyingList<T> : List<T>
    {
        /// <summary>
        /// Appends to the end of the list, as List.Add does.
        /// </summary>
        public void AddItem(T item)
        {
            this.Add(item);
        }
    }

    /// <summary>
    /// One map of the game data that the licence server hands on: its name and its gates to
    /// other maps.
    /// </summary>
    public class MapBase
    {
        /// <summary>
        /// GetMapName and GetMapIndex search with List.Find, so when ids or names repeat the first
        /// map wins.
        /// </summary>
        public int MapID;
        public string Name;
        public List<AutoPathEntry> Links = new List<AutoPathEntry>();
    }

    /// <summary>
    /// A feature that the licence server granted, with the number of accounts it covers.
    /// </summary>
    public class LicenseFeature
    {
        /// <summary>
        /// GetLimit matches this with ==, so case and spacing must match exactly.
        /// </summary>
        public string Key;
        public int Slots;
    }
}
