/*
 * Holds the application-wide state: every attached account, the selected one, and global settings
 * with the licence data. MemoryReader.AttachClient appends accounts and ResetAccount removes them
 * by index. LicenseInfo sums the slots granted per feature key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Automation;

namespace App
{
    public class AutoController
    {
        /// <summary>
        /// ResetAccount uses RemoveAt, so the indices of later accounts drop by one, and any index
        /// held across a removal then points to the next account.
        /// </summary>
        public List<QuestBot> AllAutoAccounts = new List<QuestBot>();
        /// <summary>
        /// ResetAccount sets this to null when it removes the account it refers to.
        /// </summary>
        public QuestBot CurrentAuto;
        public bool HasActiveProfile;
        public GlobalSettings Settings = new GlobalSettings();
        public bool UIAvailable;
    }

    public class GlobalSettings
    {
        public Automation2 Account = new Automation2();
        public int AliveFailedCounts;
        public BotBase.AppMode3 AppMode;
        public BotBase.AppMode3 AppMode2;
        public List<string> CharInfoBriefBases = new List<string>();
        public int CheDoCounts;
        public int CheDoDuration;
        public List<int> CheDoPrices = new List<int>();
        public int CheDoStatus;
        public bool DanhHieuOnOff;
        public bool DongYPhuDoi;
        public int EnableCheDo;
        public int EnableYTO;
        public bool IsLoggedIn;
        public bool LamNheAuto;
        public List<LoginProfile> ListLoginProfile = new List<LoginProfile>();
        public int NVActionDelay;
        public List<int> ProcessList = new List<int>();
        public int Q12TCDuration;
        public bool ThangCheDo;
        public long TimeGiaiDoHoa;
        public bool TipHuongDan;
        public int TrungAcItemID;
        public bool TuDongYChuyenCanh;
        public bool TuKetNoiLai;
        public bool TuMuaCKH;
        public bool TuThoatGameDis;
        public bool WasPro;
        public int YTODuration;
        public bool cboxNoKS;
        public bool cboxYTOGiaHan;
        public bool optAcceptNewGame;
        public bool optArrangeSkillByName;
        public bool optChangeTargetFast;
        public bool optGCafe;
        public bool optKinhMachNghichHanh;
        public int optLoginCungLuc;
        public bool optNoSkillLag;
        public bool optPhuBanKeoDoi;
        public bool optSuDungF1;
    }

    public class Automation2
    {
        public List<PackageEntry> BangGia = new List<PackageEntry>();
        public int CraftingPrice;
        public DateTime ExpireDate;
        public bool IsLoginGGold;
        public long LastLogin;
        public long LastValidTimeStamp;
        public LicenseInfo MyLicense = new LicenseInfo();
        public int Price1HQuest;
        public double RemainGGoldBalance;
        public double RemainGGoldPromo;
        public double RemainMSeconds;
        public string UniqueSessionID;
        public string Username;
    }

    public class LicenseInfo
    {
        public List<LicenseFeature> ListTinhNang = new List<LicenseFeature>();
        /// <summary>
        /// Returns the same sum as GetLimit.
        /// </summary>
        public int CountSlots(string item)
        {
            return GetLimit(item);
        }
        /// <summary>Accounts that the licence server granted for this licence kind.</summary>
        public int GetLimit(string hKID)
        {
            // Every feature whose Key equals hKID adds its Slots, compared case-sensitively. Two
            // "A" features of 2 and 3 give 5; no match gives 0.
            int slots = 0;
            foreach (LicenseFeature feature in ListTinhNang)
            {
                if (feature.Key == hKID) slots += feature.Slots;
            }
            return slots;
        }
    }
}
