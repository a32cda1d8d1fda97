using System;
using System.Collections.Generic;
using System.Text;
using App.Core;
using Automation;
using Localization;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        /// <summary>
        /// Decodes count bytes from index with the program's text encoding.
        /// </summary>
        public static string BytesToString(byte[] bytes, int index, int count)
        {
            return Encoding.GetEncoding(StringTable.EncodingName()).GetString(bytes, index, count);
        }

        /// <summary>
        /// Undoes the client's packet cipher in place: every byte from CipherStart to the packet's
        /// end (six header bytes plus the body length at [2..3]) was XORed with CipherKey.
        /// </summary>
        public static void DecryptPacket(byte[] tempNewPacket)
        {
            int end = 6 + ByteReader.ReadUInt16(tempNewPacket, 2);
            for (int i = Native.GameClient.CipherStart; i < end; i++)
            {
                tempNewPacket[i] ^= Native.GameClient.CipherKey;
            }
        }

        /// <summary>
        /// The text between the startNth occurrence of start and the endNth occurrence of end
        /// after it; blank when either is missing. ("a[1]b", "[", "]", 1, 1) gives "1".
        /// </summary>
        public static string ExtractBetween(string text, string start, string end, int startNth, int endNth)
        {
            int from = 0;
            for (int i = 0; i < startNth; i++)
            {
                from = text.IndexOf(start, from, StringComparison.Ordinal);
                if (from < 0) return string.Empty;
                from += start.Length;
            }
            int to = from, next = from;
            for (int i = 0; i < endNth; i++)
            {
                to = text.IndexOf(end, next, StringComparison.Ordinal);
                if (to < 0) return string.Empty;
                next = to + end.Length;
            }
            return text.Substring(from, to - from);
        }

        /// <summary>
        /// Versions 3 and 4 have opcodes of their own; 1, 2 and 5 to 8 share family 356's (its
        /// handlers are their only ones, and 5 to 8 reach the chat parser and its fixes through
        /// them). Any other version is its own family.
        /// </summary>
        public static int GetVersionFamily(int versionNum)
        {
            return versionNum == 1 || versionNum == 2 || (versionNum >= 5 && versionNum <= 8) ? 356 : versionNum;
        }

        /// <summary>
        /// True while the program runs in PRO mode, as the licence session set it.
        /// </summary>
        public static bool IsExtendedMode()
        {
            return frmLogin.GAuto != null && frmLogin.GAuto.Settings.AppMode == BotBase.AppMode3.Pro;
        }
    }
}
