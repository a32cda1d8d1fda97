/*
 * Holds the program-wide static state: the shared AutoController and its stopwatch, time stamps,
 * server and hash lists, map bases, exit flags and the open sub-forms. The class declares only
 * static members, so every part of the program reads and writes the same values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using App;
using SydeDex.Forms;

namespace SydeDex
{
    public class frmLogin : Form
    {
        public static bool AlreadyExit;
        public static bool AutoInfoOK;
        public static List<string> BlackListHash = new List<string>();
        public static long CheDoStamp;
        /// <summary>
        /// Set once from the string table when the class is first initialised.
        /// </summary>
        public static string CompilingLanguage = Localization.StringTable.LanguageCodeA();
        public static long EnumProcessStamp;
        public static bool FinishDownloadingBases;
        public static bool ForcefullyExit;
        public static AutoController GAuto;
        /// <summary>
        /// Program.Main replaces this unstarted instance with one from Stopwatch.StartNew before
        /// the main window is built.
        /// </summary>
        public static Stopwatch GlobalTimer = new Stopwatch();
        public static string HWID;
        public static List<string> HashDB = new List<string>();
        public static long HotKeyClickStamp;
        public static long KeepAliveStamp;
        public static List<MapBase> MyBases = new List<MapBase>();
        public static List<string> MyHashList = new List<string>();
        public static long PKFormStamp;
        public static long SchedulerStamp;
        public static string Separator = " ";
        /// <summary>
        /// Reads GAuto on every access, so it follows any later reassignment of GAuto.
        /// </summary>
        public static AutoController SymeTia { get { return GAuto; } }
        public static List<string> TKMinorServers = new List<string>();
        public static List<string> TKServers = new List<string>();
        public static List<string> VNGServers = new List<string>();
        public static frmCheDo cheDoForm;
        public static bool flagIsKicked;
        public static frmGLogin formProfile;
        public static frmAutoPK pkForm;
        public static frmScheduler schedulerForm;
    }
}
