using System;

namespace Quaroza
{
    /// <summary>
    /// The 16-bit CRC of Quaroza API frames: the same CRC-16/CCITT as UTLS.ComputeChecksum,
    /// over a buffer or fed a byte at a time.
    /// </summary>
    public class CRC
    {
        private UInt16 Seed;
        private UInt16 Stream;

        public CRC(UInt16 seed)
        {
            Seed = seed;
            Stream = seed;
        }

        public unsafe UInt16 crctable(byte[] data, int offset, int length)
        {
            fixed (byte* p = data)
            {
                return ZALNENO.UTLS.ComputeChecksum((sbyte*)(p + offset), (uint)length, Seed);
            }
        }

        public void NewStream()
        {
            Stream = Seed;
        }

        public unsafe void WriteStream(byte value)
        {
            Stream = ZALNENO.UTLS.ComputeChecksum((sbyte*)&value, 1, Stream);
        }

        public UInt16 CRCstream()
        {
            return Stream;
        }
    }
}
