using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        public static string BytesToString(byte[] tempNewPacket, int arg1, int totalSize)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static int ChooseVersion(int versionNum)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static void DecryptPacket(byte[] tempNewPacket)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static string ExtractBetween(string packetBuffer, string arg1, string arg2, int arg3, int arg4)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static int GetVersionCode(int versionNum)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static int GetVersionFamily(int versionNum)
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static bool IsExtendedMode()
        {
            throw new NotImplementedException("Packets and game-account logins");
        }

        public static string A(string text, string start, string end, int arg3, int arg4)
        {
            return ExtractBetween(text, start, end, arg3, arg4);
        }
    }
}
