/*
 * Part of Log. It keeps a fixed number of 12-byte log records in unmanaged memory, filled one
 * 16-record block at a time. Each record packs aerator flags plus one temperature and oxygen
 * reading into AerOxygen, and a second temperature and oxygen pair into TempOxygen. Aerator, Temp
 * and Oxgyen unpack these fields with shifts and masks.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	public partial class Log : IDisposable
	{
		/// <summary>
		/// AerOxygen holds oxygen in bits 12–20 and temperature in bits 21–29, which are the values
		/// read for Buoy 0. TempOxygen holds oxygen in bits 0–8 and temperature in bits 9–17, which
		/// are read for any other Buoy.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 0x0c)]
		private struct _Log
		{
			[FieldOffset(0)]
			public DATETIME Timestamp;
			[FieldOffset(4)]
			public UInt32 AerOxygen;
			[FieldOffset(8)]
			public UInt32 TempOxygen;
		}

        public static int BlockSize = 16;

		unsafe _Log *LogItems ;

		int length;

		public unsafe Log(Int32 ArrayLength)
		{
            // Negative or oversized counts fail the UInt32 check and pass -1 to the allocation
            // instead of a size.
            if ((UInt32)ArrayLength <= 357913941)
            {
                LogItems = (_Log*)Marshal.AllocHGlobal(ArrayLength * 0x0c);
            }
            else
            {
                LogItems = (_Log*)Marshal.AllocHGlobal(-1);
            }
            length = ArrayLength;
        }

        private void Destruct()
        {
            this.ReleaseNative();
        }

        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal((IntPtr)LogItems);
            LogItems = null;
        }

        public static int SizeOf()
        {
            return ((BlockSize) * 0x0c);
        }

        public unsafe DateTime ReadTime(Int32 Log)
        {
            return UTLS.TimeConversion(LogItems[Log].Timestamp);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Aerator(Int32 Location, Int32 A)
        {
            return (LogAeratorRead(LogItems[Location], A) != 0);
        }

        /// <summary>
        /// The twelve aerator running bits are bits 0-11 of AerOxygen, below its oxygen reading.
        /// </summary>
        private static UInt32 LogAeratorRead(_Log Item, Int32 A)
        {
            return (Item.AerOxygen >> A) & 1;
        }

        public unsafe Int32 Temp(Int32 Location, Int32 Buoy)
        {
            Int32 Temp;
            // Both fields are 9 bits wide, giving values 0–511. Example: AerOxygen 0x0C850008
            // gives Temp 100 for buoy 0, Oxgyen 80, and Aerator(…, 3) true.
            if (Buoy == 0)
            {
                Temp = (Int32)(LogItems[Location].AerOxygen >> 21 & 511);
            }
            else
            {
                Temp = (Int32)(LogItems[Location].TempOxygen >> 9 & 511);
            }
            return Temp;
		}

		public unsafe Int32 Oxgyen(Int32 Location, Int32 Buoy)
		{
			Int32 Oxgyen;
			if (Buoy == 0)
			{
				Oxgyen = (Int32)(LogItems[Location].AerOxygen >> 12 & 0x1ff);
			}
			else
			{
				Oxgyen = (Int32)(LogItems[Location].TempOxygen & 0x1ff);
			}
			return Oxgyen;
		}

		public unsafe void FillBlockFromArray(Byte[] ByteArray, Int32 Group)
		{
			if (ByteArray.Length != ((0x0c * BlockSize)))
			{
				throw new Exception("Length must be " + ((0x0c * BlockSize)));
			}
			// The Int64 cast keeps (Group + 1) × 16 from overflowing. Only whole 16-record blocks
			// that lie inside length are accepted.
			if (Group < 0 || ((Int64)Group + 1) * BlockSize > length)
			{
				throw new Exception("Buffer overrun at " + length );
			}
			System.IntPtr ptr_LogItems = (IntPtr)(LogItems + (Group * BlockSize));
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, ptr_LogItems, ((0x0c * BlockSize)));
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
