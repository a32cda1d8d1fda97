/*
 * Holds the settings for a route script: an on/off flag, a chosen sect index, a stop level, an
 * ordered list of steps with a position in that list, and a stat priority index. It also holds a
 * fixed, shared table of nine sect entries keyed 0 to 8.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace App
{
    public class RouteSettings
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Defaults to 3, which picks the entry with key 3 in SectEnvoys. The keys run from 0 to 8,
        /// and nothing here checks that the index stays in that range.
        /// </summary>
        public int SelectedSectIndex { get; set; } = 3;
        public int StopLevel { get; set; } = 10;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add steps without checking for
        /// null first.
        /// </summary>
        public List<ScriptStep> Steps { get; set; } = new List<ScriptStep>();
        public int StatPriorityIndex { get; set; }
        /// <summary>
        /// Starts at 0, the first item of Steps. Nothing here keeps it within Steps.Count.
        /// </summary>
        public int CurrentStepIndex { get; set; } = 0;

        // Данные о сектах
        public static readonly Dictionary<int, SectEntry> SectEnvoys = new Dictionary<int, SectEntry>
    {
        {0, new SectEntry { SectName = Localization.StringTable.k(), PosX = 169, PosY = 172, EnvoyName = Localization.StringTable.L(), MenuType = 0, MenuIndex = 0 }},
        {1, new SectEntry { SectName = Localization.StringTable.l(), PosX = 171, PosY = 154, EnvoyName = Localization.StringTable.M(), MenuType = 0, MenuIndex = 0 }},
        {2, new SectEntry { SectName = Localization.StringTable.m(), PosX = 170, PosY = 163, EnvoyName = Localization.StringTable.N(), MenuType = 0, MenuIndex = 0 }},
        {3, new SectEntry { SectName = Localization.StringTable.n(), PosX = 160, PosY = 148, EnvoyName = Localization.StringTable.O(), MenuType = 0, MenuIndex = 0 }},
        {4, new SectEntry { SectName = Localization.StringTable.o(), PosX = 150, PosY = 149, EnvoyName = Localization.StringTable.P(), MenuType = 0, MenuIndex = 0 }},
        {5, new SectEntry { SectName = Localization.StringTable.p(), PosX = 148, PosY = 157, EnvoyName = Localization.StringTable.Q(), MenuType = 0, MenuIndex = 0 }},
        {6, new SectEntry { SectName = Localization.StringTable.q(), PosX = 150, PosY = 168, EnvoyName = Localization.StringTable.R(), MenuType = 0, MenuIndex = 0 }},
        {7, new SectEntry { SectName = Localization.StringTable.r(), PosX = 158, PosY = 174, EnvoyName = Localization.StringTable.S(), MenuType = 0, MenuIndex = 0 }},
        {8, new SectEntry { SectName = Localization.StringTable.s(), PosX = 164, PosY = 172, EnvoyName = Localization.StringTable.T(), MenuType = 0, MenuIndex = 0 }}
    };
    }
}
