using System;

namespace App.Core
{
    public static class ByteReader
    {
        public static int ReadUInt16(byte[] _RingRef, int tempArrIndex1)
        {
            throw new NotImplementedException();
        }
    }
}
