using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	/// <summary>
	/// One 32-byte system message: a 4-byte DATETIME, then 28 bytes of text.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 0x20)]
	public unsafe struct SysLogItem
	{
		[FieldOffset(0)]
		public DATETIME Datetime;
		[FieldOffset(4)]
		public fixed sbyte StringItem[0x1c];
	}

    /// <summary>
    /// SysLog Array
    /// </summary>
	public class SysLog : IDisposable
	{
        /// <summary>
        /// Unmanaged array pointer
        /// </summary>
		public unsafe SysLogItem * LogItems;

        /// <summary>
        /// Length of array
        /// </summary>
		public Int32 Length;

		/// <summary>
		/// Four entries make one download block, so SizeOf is 0x20 * 4 = 128 bytes.
		/// </summary>
		public static int BlockSize = 4;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="length">number of log entries</param>
        public unsafe SysLog(Int32 length)
        {
            Length = length;
            // The cast to UInt32 sends negative lengths down the else branch along with lengths
            // too large for length * 32.
            if ((UInt32)length <= 134217727)
            {
                LogItems = (SysLogItem*)Marshal.AllocHGlobal(length * 32);
            }
            else
            {
                LogItems = (SysLogItem*)Marshal.AllocHGlobal(-1);
            }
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

        /// <summary>
        /// Size of a block in bytes
        /// </summary>
		public static Int32 SizeOf()
		{
			return (0x20 * BlockSize);
		}

        /// <summary>
        /// Read the nth log entry body
        /// </summary>
		public unsafe String ReadLog(Int32 Log)
		{
			string ReadLog = null;
			string ChartName;
			// Text starts 4 bytes into the entry and is read as 8-bit characters up to the first
			// zero byte.
			ReadLog = new string((sbyte *)((byte*)LogItems + (Log * 32) + 4));
			ChartName = ReadLog;
			return ChartName;
		}

        /// <summary>
        /// read the datetime portion of nth log entry
        /// </summary>
        public unsafe System.DateTime ReadTime(Int32 Location)
        {
            return UTLS.TimeConversion(*(DATETIME*)((byte*)LogItems + Location * 32));
        }

        /// <summary>
        /// copies bytes to array
        /// </summary>
		public unsafe void FillBlockFromArray(Byte[] ByteArray, Int32 offset, Int32 Group)
		{
			if (ByteArray.Length != ((0x20 * BlockSize) + offset))
			{
				throw new Exception("Length must be " + (0x20 * BlockSize));
			}
			// Group g fills entries 4g to 4g+3. For Length 10, groups 0 and 1 fit and group 2
			// throws. The Int64 cast keeps the product from overflowing.
			if (Group < 0 || ((Int64)Group + 1) * BlockSize > Length)
			{
				throw new Exception("Buffer overrun at " + Length);
			}
			// This is byte arithmetic: 128 bytes per group.
			System.IntPtr ptr_LogItems = (IntPtr)((byte*)LogItems + (0x20 * Group * BlockSize));
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr_LogItems, (0x20 * BlockSize));
		}

		#region IDisposable Members

		/// <summary>
		/// Managed/unmanaged dispose
		/// </summary>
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

        /// <summary>
        /// Releases the unmanaged array
        /// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
