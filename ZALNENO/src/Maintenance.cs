/*
 * Keeps maintenance records for twelve aerators in one native buffer that holds twelve packed
 * 16-byte MAINTENANCE records, 192 bytes in all. Each constructor allocates the buffer with
 * Marshal.AllocHGlobal and gives Aerator[i] a pointer to record i, whose properties read and write
 * fields at fixed byte offsets. FillFromArray and ArrayFromStruct copy the whole buffer in and
 * out. Dispose frees the buffer, after which the items must not be used.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	/// <summary>
	/// With Pack=1 the two ints take bytes 0 to 7 and the eight byte fields take bytes 8 to 15, the
	/// same offsets _Item hard-codes, so this layout and those properties must change together.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct MAINTENANCE
	{
		public int	Life;
		public int	Hours;
		public byte	Oil_month;
		public byte	Oil_year;
		public byte	Motor_month;
		public byte	Motor_year;
		public byte	Belt_month;
		public byte	Belt_year;
		public byte	Install_month;
		public byte	Install_year;
	}

	/// <summary>
	/// Summary description for Maintenance.
	/// </summary>
	public class Maintenance : IDisposable
	{
		public unsafe MAINTENANCE*	MT;
		public _Item[]				Aerator;
		/// <summary>
		/// Reads and writes through a pointer into the owner's buffer rather than a copy, so it is
		/// valid only while that Maintenance is undisposed.
		/// </summary>
		public class _Item
		{
			unsafe MAINTENANCE		*MyPtr;

			public unsafe _Item(MAINTENANCE *ptr)
			{
				MyPtr = ptr;
			}

			/// <summary>
			/// MyPtr stays null here, and the properties need the pointer given by the other
			/// constructor.
			/// </summary>
			public unsafe _Item()
			{

			}
			public unsafe uint Life
			{
				get
				{
					return (uint)(*((int*)MyPtr));
				}
				set
				{
					(*((int*)MyPtr)) = (int)value;
				}
			}
			public unsafe uint Hours
			{				
					get
				{
					return (uint)(*(int*)((byte*)MyPtr + (4)));
				}
				set
				{
					(*(int*)((byte*)MyPtr + (4))) = (int)value;
				}
			}
			public unsafe byte Oil_month
			{
				get
				{
					return (*((byte*)MyPtr + (8)));
				}
				set
				{
					(*((byte*)MyPtr + (8))) = value;
				}
			}
			public unsafe byte Oil_year
			{
				get
				{
					return (*((byte*)MyPtr + (9)));
				}
				set
				{
					(*((byte*)MyPtr + (9))) = value;
				}
			}
			public unsafe byte Motor_month
			{
				get
				{
					return (*((byte*)MyPtr + (10)));
				}
				set
				{
					(*((byte*)MyPtr + (10))) = value;
				}
			}
			public unsafe byte Motor_year
			{
				get
				{
					return (*((byte*)MyPtr + (11)));
				}
				set
				{
					(*((byte*)MyPtr + (11))) = value;
				}
			}
			public unsafe byte Belt_month
			{
				get
				{
					return (*((byte*)MyPtr + (12)));
				}
				set
				{
					(*((byte*)MyPtr + (12))) = value;
				}
			}
			public unsafe byte Belt_year
			{
				get
				{
					return (*((byte*)MyPtr + (13)));
				}
				set
				{
					(*((byte*)MyPtr + (13))) = value;
				}
			}
			public unsafe byte Install_month
			{
				get
				{
					return (*((byte*)MyPtr + (14)));
				}
				set
				{
					(*((byte*)MyPtr + (14))) = value;
				}
			}
			public unsafe byte Install_year
			{
				get
				{
					return (*((byte*)MyPtr + (15)));
				}
				set
				{
					(*((byte*)MyPtr + (15))) = value;
				}
			}
		}

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// Maintenance
		/// </summary>
		public unsafe Maintenance(byte[] ByteArray, int offset)
		{
			int i;
			
			MT = (MAINTENANCE*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _Item[12];
			for (i = 0; i < 12; i++)
			{
				// Record i starts i*16 bytes into the buffer; for example, Aerator[3] points at
				// byte 48.
				Aerator[i] = new _Item((MAINTENANCE*)((byte*)MT + i * sizeof(MAINTENANCE)));
				// This call sits inside the loop, so the whole 192-byte copy repeats on each of
				// the twelve passes, and a wrong-length array throws on the first pass.
				FillFromArray(ByteArray, offset);
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.Maintenance"/> class.
		/// </summary>
		public unsafe Maintenance()
		{
			int i;
			
			// AllocHGlobal does not clear memory, so the records hold undefined bytes until
			// FillFromArray is called.
			MT = (MAINTENANCE*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _Item[12];
			for (i = 0; i < 12; i++)
			{
				Aerator[i] = new _Item((MAINTENANCE*)((byte*)MT + i * sizeof(MAINTENANCE)));
			}
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private unsafe void ReleaseNative()
		{
			Marshal.FreeHGlobal(new IntPtr(MT));
			MT = null;
		}

		#endregion

		/// <summary>
		/// SizeOf the structure
		/// </summary>
		public static unsafe int SizeOf()
		{
			// Twelve records of 16 bytes give 192, the size of the buffer and of every array
			// copied in or out.
			int i = sizeof(MAINTENANCE) * 12;
		
			return i;
		}

		/// <summary>
		/// Fill structure from array
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			// The array must end exactly at the last record, so offset 8 needs length 200, and any
			// other length throws before anything is copied.
			if (ByteArray.Length != (offset + SizeOf()))
				throw new System.Exception("Length must be " + SizeOf());

			IntPtr ptr = new IntPtr(MT);
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr, SizeOf());
		}

		/// <summary>
		/// ArrayFromStruct
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			byte[] Ret = new byte[SizeOf()];
			IntPtr ptr = new IntPtr(MT);
			System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, SizeOf());	
			return Ret;
		}

		#region IDisposable Members
		
		/// <summary>
		/// Both flag values end in ReleaseNative, so the buffer is freed either way.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposeIt)
		{
			if (disposeIt)
			{
				Destruct();
			}
			else
			{
				ReleaseNative();
			}
		}
		/// <summary>
		/// Frees the buffer, then skips finalization for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		#endregion
	}
}
