using System.Drawing;

namespace SymeTia_Auto_None.Properties
{
    /// <summary>
    /// The program's images. The expand and collapse art is missing: each is a blank placeholder.
    /// </summary>
    public static class Resources
    {
        public static Bitmap collapse = new Bitmap(16, 16);
        public static Bitmap expand = new Bitmap(16, 16);
    }
}
