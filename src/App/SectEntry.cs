/*
 * Describes one sect entry: a map position, two names that default to StringTable.d(), and a menu
 * type and index.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

namespace App
{
    public class SectEntry
    {
        public int PosX { get; set; }
        public int PosY { get; set; }
        public string SectName { get; set; } = Localization.StringTable.d();
        public string EnvoyName { get; set; } = Localization.StringTable.d();
        public int MenuType { get; set; }
        public int MenuIndex { get; set; }
    }
}
