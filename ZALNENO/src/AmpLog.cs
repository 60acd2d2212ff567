/*
 * Wraps an unmanaged array of amp log records, which is allocated once in the constructor and
 * filled in blocks of 12 records (240 bytes) copied from byte arrays. The read methods index
 * straight into that buffer by record number. Dispose frees the buffer and nulls the pointer, so
 * no read may follow Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class AmpLog : IDisposable
    {
        private unsafe AMP_LOG* LogItems;
        private int length;

        public unsafe AmpLog(int ArrayLength)
        {
            length = ArrayLength;
            uint size;
            // Lengths up to 214,748,364 keep Length*20 inside uint; for example, 100 records ask
            // for 2,000 bytes. Larger lengths, and negative ones (which wrap to a large uint),
            // request 0xFFFFFFFF bytes instead.
            if ((uint)Length <= 214748364)
            {
                size = (uint)Length * 20;
            }
            else
            {
                size = 0xFFFFFFFF;
            }
            LogItems = (AMP_LOG*)Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
        }
        /// <summary>
        /// This is public and writable, so changing it changes both SizeOf and the block length
        /// that FillBlockFromArray requires.
        /// </summary>
        public static int BlockSize = 12;

        public static int SizeOf()
        {
            return BlockSize * 20;
        }
        public unsafe DateTime ReadTime(int Log)
        {
            return UTLS.TimeConversion(LogItems[Log].TimeDate);
        }
        public unsafe int AeratorAmps(int Location, int A)
        {
            return LogItems[Location].AeratorAmps[A];
        }

        public unsafe int TestAmps(int Location, int Buoy)
        {
            return LogItems[Location].TestAmps[Buoy];
        }
        public unsafe int CalAmps(int Location, int Buoy)
        {
            return LogItems[Location].CalAmps[Buoy];
        }

        public unsafe void FillBlockFromArray(byte[] ByteArray, int Group)
        {
            if (ByteArray.Length != BlockSize * 20)
            {
                throw new Exception("Length must be " + (BlockSize * 20));
            }
            // Rejects any block whose end passes the buffer. With Length 24, Group 1 ends at byte
            // 480 and fits, while Group 2 would end at byte 720 and throws.
            if ((uint)((Group + 1) * BlockSize * 20) > (uint)(length * 20))
            {
                throw new Exception("Buffer overrun at " + length);
            }

            // Pointer arithmetic steps in whole records, so Group 2 starts at record 24.
            IntPtr ptr = new IntPtr((void*)(LogItems + Group * BlockSize));
            Marshal.Copy(ByteArray, 0, ptr, BlockSize * 20);
        }

        public int Length
        {
            get
            {
                return length;
            }
        }


        #region " IDisposable Support "
        /// <summary>
        /// Both branches end in ReleaseNative, so the buffer is freed whatever the flag is.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Destruct();
            }
            else
            {
                ReleaseNative();
            }
        }
        private unsafe void Destruct()
        {
            ReleaseNative();
        }
        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal(new IntPtr((void*)LogItems));
            LogItems = null;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
