/*
 * Holds one 256-byte run log record in unmanaged memory and decodes its entries. FillFromArray
 * copies bytes into the record, and the array constructor calls it at once. CopyOut copies the
 * record back out. Amps, MV, Mark and Last read entry loc of the record's arrays. Dispose or the
 * finalizer frees the memory once.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public unsafe class BuoyLog : IDisposable
    {
        BuoyRunLog* BRL;
        public unsafe BuoyLog(Byte[] ByteArray, int offset)
        {
            BRL = (BuoyRunLog*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
            FillFromArray(ByteArray, offset);
        }
        public unsafe BuoyLog()
        {
            // Memory from AllocHGlobal is not cleared, so the record holds undefined bytes until
            // FillFromArray runs.
            BRL = (BuoyRunLog*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
        }
        void UnmanagedDispose()
        {
            if (BRL != null)
            {
                Marshal.FreeHGlobal(new IntPtr(BRL));
                // Nulling the pointer lets Dispose and the finalizer both run this without freeing
                // twice.
                BRL = null;
            }
        }
        ~BuoyLog()
        {
            UnmanagedDispose();
        }

        public static int SizeOf()
        {
            return 256;
        }
        public void FillFromArray(Byte[] ByteArray, Int32 offset)
        {

            // The record must end exactly at the array's end: with offset 10 the array must be 266
            // bytes long, and a longer array is rejected too.
            if (ByteArray.Length != offset+SizeOf())
                throw new Exception("Length must be " + SizeOf());

            IntPtr ptr = new IntPtr(BRL);
            Marshal.Copy(ByteArray, offset, ptr, SizeOf());
        }
        public byte[] CopyOut{
            get{
                byte[] output = new byte[SizeOf()];
                IntPtr ptr = new IntPtr(BRL);
                Marshal.Copy(ptr, output, 0, SizeOf());
                return (output);
            }
        }
        public unsafe UInt16 Amps(Int32 loc)
        {
            // Each AmpLogSetPoint entry packs a 14-bit current in bits 0–13 with flags in bits 14
            // and 15: raw 0xC123 gives Amps 291, Mark true and Last true.
            return (UInt16)(BRL->AmpLogSetPoint[loc] & 0x3fff);
        }
        public unsafe UInt16 MV(Int32 loc)
        {
            return (UInt16)(BRL->MVLog[loc]);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Mark(Int32 loc)
        {
            return (((BRL->AmpLogSetPoint[loc]) >> 14) & 1) != 0 ? true : false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Last(Int32 loc)
        {
            return (((BRL->AmpLogSetPoint[loc]) >> 15) & 1) != 0 ? true : false;
        }

        #region IDisposable Members
        protected virtual void Dispose(bool disposing)
        {
            UnmanagedDispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
