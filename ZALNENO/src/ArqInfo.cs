/*
 * Holds one 24-byte unmanaged record copied from a byte array and decodes its BuoyCtrl word into
 * ten single-bit flags. Either constructor allocates the buffer. The parameterless one leaves it
 * unfilled until FillBlockFromArray is called, and reads made before then return whatever the
 * fresh allocation held. Dispose frees the buffer and sets the pointer to null.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class ArqInfo : IDisposable
    {
        private unsafe _ARQinfo* LogItems;
        private int length;

        public unsafe ArqInfo(byte[] ByteArray, int offset) {
            LogItems = (_ARQinfo*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
            // This is set to 12 whatever the data is; it does not track how many bytes were
            // copied.
            length = 12;
            FillBlockFromArray(ByteArray, offset);
        }

        public unsafe ArqInfo() {
            LogItems = (_ARQinfo*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
            length = 12;
        }

        public static int SizeOf()
        {
            return 24;
        }

        public int Length
        {
            get
            {
                return length;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Buoy1(int Location)
        {
            // Each flag reads one bit of BuoyCtrl, from 0x01 here up to 0x200 for MinRun. A
            // BuoyCtrl of 0x205 therefore makes Buoy1, Single_1 and MinRun true and the other
            // seven false.
            return ((LogItems[Location].BuoyCtrl & 0x01) == 0x01);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Buoy2(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x02) == 0x02);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Single_1(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x04) == 0x04);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Single_2(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x08) == 0x08);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Daily_1(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x10) == 0x10);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Daily_2(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x20) == 0x20);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Multi_1(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x40) == 0x40);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Multi_2(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x80) == 0x80);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ER(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x100) == 0x100);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MinRun(int Location)
        {
            return ((LogItems[Location].BuoyCtrl & 0x200) == 0x200);
        }
        public unsafe void FillBlockFromArray(byte[] ByteArray, int offset)
        {
            // The record must be the last 24 bytes of the array. A 30-byte array works only with
            // offset 6, and any shorter or longer tail throws before anything is copied.
            if (ByteArray.Length - offset != SizeOf())
            {
                throw new Exception("Length must be " + SizeOf());
            }
            IntPtr ptr = new IntPtr((void*)LogItems);
            Marshal.Copy(ByteArray, offset, ptr, SizeOf());
        }

        #region " IDisposable Support "
        /// <summary>
        /// Disposing true and false both reach ReleaseNative; Destruct only forwards to it.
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
