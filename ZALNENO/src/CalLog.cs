/*
 * Stores a fixed number of 12-byte calibration records in one unmanaged array. The array is filled
 * either 16 records at a time with FillBlockFromArray or all at once with CopyIn. The per-record
 * readers return the timestamp through UTLS.TimeConversion and the raw 16-bit fields, and CalcSolu
 * drops the top bit.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	public class CalLog : IDisposable
	{
		[StructLayout(LayoutKind.Explicit)]
		public struct _CalLog
		{
			[FieldOffset(0)]
			public DATETIME Datetime;
			[FieldOffset(4)]
			public UInt16 CaMv;
			[FieldOffset(6)]
			public UInt16 Temp;
			[FieldOffset(8)]
			public UInt16 Pres;
			[FieldOffset(0x0a)]
			public UInt16 CalcSolu;
		}

        /// <summary>
        /// Records per block. SizeOf and FillBlockFromArray both use it, so changing it changes the
        /// required block length, now 16 × 12 = 192 bytes.
        /// </summary>
        public static int BlockSize = 16;

		private unsafe _CalLog *LogItems = null;

		private int length;

		public unsafe CalLog(Int32 ArrayLength)
		{
            // The UInt32 cast also sends negative counts into the else branch. 357913941 is the
            // largest n for which 12 × n is below 2^32. Larger counts pass -1 to the allocation
            // instead of a size.
            if ((UInt32)ArrayLength <= 357913941)
            {
                LogItems = (_CalLog*)Marshal.AllocHGlobal(ArrayLength * 0x0C);
            }
            else
            {
                LogItems = (_CalLog*)Marshal.AllocHGlobal(-1);
            }
            length = ArrayLength;
        }

        #region IDisposable Members

        private void Destruct()
        {
            this.ReleaseNative();
        }


        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal((IntPtr)LogItems);
            LogItems = null;
        }

        #endregion

        public static int SizeOf()
        {
            return ((BlockSize) * 0x0c);
        }

        public unsafe DateTime ReadTime(Int32 Log)
        {
            return UTLS.TimeConversion(LogItems[Log].Datetime);
        }

        public unsafe Int32 CaMv(Int32 Location)
        {
            return (LogItems[Location].CaMv);
        }

        public unsafe Int32 Temp(Int32 Location)
        {
            return LogItems[Location].Temp;
        }

        public unsafe Int32 Pressure(Int32 Location)
        {
            return LogItems[Location].Pres;
        }

        /// <summary>
        /// Masks off bit 15, so a stored 0x8123 reads as 0x0123 (291).
        /// </summary>
        public unsafe Int32 CalcSolu(Int32 Location)
        {
            return (Int32)(LogItems[Location].CalcSolu & 0x7fff);
        }

        public unsafe void FillBlockFromArray(Byte[] ByteArray, Int32 Group)
        {
            if (ByteArray.Length != ((0x0C * BlockSize)))
            {
                throw new Exception("Length must be " + ((0x0c * BlockSize)));
            }
            // Group g covers records g×16 to g×16+15, and the whole group must lie within length.
            // The Int64 cast stops the product from overflowing. With length 40, groups 0 and 1
            // load but group 2 throws (48 > 40), so the last 8 records can come only from CopyIn.
            if (Group < 0 || ((Int64)Group + 1) * BlockSize > length)
            {
                throw new Exception("Buffer overrun at " + length);
            }
            System.IntPtr ptr_LogItems = (IntPtr)(LogItems + (Group * BlockSize));
            System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, ptr_LogItems, ((0x0C * BlockSize)));
        }

        public unsafe void CopyIn(Byte[] ByteArray)
        {
            // A whole-array load: the byte count must equal length × 12 exactly.
            if (ByteArray.Length != (length * 0x0C))
            {
                throw new Exception("Length must be " + (length * 0x0c));
            }
            System.IntPtr ptr_LogItems = (IntPtr)((LogItems));
            System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, ptr_LogItems, (length * 0x0C));
        }

        public unsafe Byte[] CopyOut
        {
            get
            {
                byte[] ByteArray = new byte[length * 0x0C];
                byte[] CopyOut;
                System.IntPtr ptr_LogItems = (IntPtr)((LogItems));
                System.Runtime.InteropServices.Marshal.Copy(ptr_LogItems, ByteArray, 0, (length * 0x0C));
                CopyOut = ByteArray;
                return CopyOut;
            }
        }

        public Int32 Length
		{
			get 
			{
				return length;
			}
		}


		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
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

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
