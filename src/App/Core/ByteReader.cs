using System;

namespace App.Core
{
    public static class ByteReader
    {
        /// <summary>
        /// Reads a little-endian 16-bit value. The second byte wraps to the buffer's start, so a
        /// field that the ring splits at its end reads whole.
        /// </summary>
        public static int ReadUInt16(byte[] buffer, int index)
        {
            return buffer[index] | (buffer[(index + 1) % buffer.Length] << 8);
        }
    }
}
