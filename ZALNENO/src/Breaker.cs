/*
 * Wraps a 16-byte native buffer of breaker settings and exposes its bytes as bit-flag switches.
 * Each constructor allocates the buffer with Marshal.AllocHGlobal and points twelve Aerator
 * wrappers at bytes 0 to 11, two BuoyTestPump wrappers at bytes 12 and 13, and two BuoyCalPump
 * wrappers at bytes 14 and 15. Writes through any wrapper therefore change the same bytes that
 * ArrayFromStruct copies out. FillFromArray loads the buffer from a byte array, and Dispose frees
 * it, after which no wrapper may be used.
 */
using System;
using System.Runtime.InteropServices;
namespace ZALNENO
{
	/// <summary>
	/// Pack=1 keeps the sixteen byte fields contiguous with no padding, so sizeof(BREAKER) is 16
	/// and each field's byte offset equals its position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct BREAKER
	{
		public byte Setting1;
		public byte Setting2;
		public byte Setting3;
		public byte Setting4;
		public byte Setting5;
		public byte Setting6;
		public byte Setting7;
		public byte Setting8;
		public byte Setting9;
		public byte Setting10;
		public byte Setting11;
		public byte Setting12;
		public byte TestPump;
		public byte TestBucket;
		public byte CalPump;
		public byte CalBucket;
	}
	/// <summary>
	/// Treats one settings byte as a set of bit flags, which _BRTP reads and writes in place.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct BRTP
	{
		public byte Setting_Stuff;
		[Flags]
		internal enum SETTING_BITS_BRTP
		{
			SETTING_Sensor = 8,
			SETTING_High   = 4,
			SETTING_Mid    = 2,
			SETTING_Low    = 1
		}
	}
	/// <summary>
	/// Breaker.
	/// </summary>
	public class Breaker : IDisposable
	{
		public _BRTP[]				Aerator;
		public _BRTP[]				BuoyTestPump;
		public _BRTP[]				BuoyCalPump;
		public unsafe BREAKER		*BR;

		/// <summary>
		/// Holds a raw pointer into the owning Breaker's buffer rather than a copy, so it stays
		/// valid only until that Breaker is disposed.
		/// </summary>
		public class _BRTP
		{
			unsafe BRTP					*MyPtr;
			
			public unsafe _BRTP(BRTP *ptr)
			{
				MyPtr = ptr;
			}

			/// <summary>
			/// MyPtr stays null here, and the flag properties need the pointer given by the other
			/// constructor.
			/// </summary>
			public unsafe _BRTP()
			{
			}

			public unsafe bool Low
			{
				get
				{
					return (*(byte*)MyPtr & (byte)BRTP.SETTING_BITS_BRTP.SETTING_Low) != 0;
				}
				// Clears this one bit, then ORs it back only when value is true, leaving the other
				// bits untouched; for example, byte 0x06 with Low set true becomes 0x07.
				set
				{
					*(byte*)MyPtr = (byte)(*(byte*)MyPtr & ~(byte)BRTP.SETTING_BITS_BRTP.SETTING_Low | (byte)(value ? BRTP.SETTING_BITS_BRTP.SETTING_Low : 0));
				}
			}
			public unsafe bool Mid
			{
				get
				{
					return (*(byte*)MyPtr & (byte)BRTP.SETTING_BITS_BRTP.SETTING_Mid) != 0;
				}
				set
				{
					*(byte*)MyPtr = (byte)(*(byte*)MyPtr & ~(byte)BRTP.SETTING_BITS_BRTP.SETTING_Mid | (byte)(value ? BRTP.SETTING_BITS_BRTP.SETTING_Mid : 0));
				}
			}
			public unsafe bool High
			{
				get
				{
					return (*(byte*)MyPtr & (byte)BRTP.SETTING_BITS_BRTP.SETTING_High) != 0;
				}
				set
				{
					*(byte*)MyPtr = (byte)(*(byte*)MyPtr & ~(byte)BRTP.SETTING_BITS_BRTP.SETTING_High | (byte)(value ? BRTP.SETTING_BITS_BRTP.SETTING_High : 0));
				}
			}
			public unsafe bool Sensor
			{
				get
				{
					return (*(byte*)MyPtr & (byte)BRTP.SETTING_BITS_BRTP.SETTING_Sensor) != 0;
				}
				set
				{
					*(byte*)MyPtr = (byte)(*(byte*)MyPtr & ~(byte)BRTP.SETTING_BITS_BRTP.SETTING_Sensor | (byte)(value ? BRTP.SETTING_BITS_BRTP.SETTING_Sensor : 0));
				}
			}
		}

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// Breaker
		/// </summary>
		public unsafe Breaker(byte[] ByteArray, int offset)
		{
			int i;
			
			BR = (BREAKER*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _BRTP[12];
			BuoyTestPump = new _BRTP[2];
			BuoyCalPump = new _BRTP[2];
			for (i = 0; i < 12; i++)
			{
				Aerator[i] = new _BRTP((BRTP*)((byte*)BR + i));
			}
			for (i = 0; i < 2; i++)
			{
				// The test-pump wrappers land on TestPump and TestBucket (bytes 12 and 13), and
				// the cal-pump wrappers land on CalPump and CalBucket (bytes 14 and 15).
				BuoyTestPump[i] = new _BRTP((BRTP*)((byte*)BR + 12 + i));
				BuoyCalPump[i] =  new _BRTP((BRTP*)((byte*)BR + 14 + i));				
			}
			
			FillFromArray(ByteArray, offset);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.Breaker"/> class.
		/// </summary>
		public unsafe Breaker()
		{
			int i;
			
			// AllocHGlobal does not clear memory, so the bytes stay undefined until FillFromArray
			// is called.
			BR = (BREAKER*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _BRTP[12];
			BuoyTestPump = new _BRTP[2];
			BuoyCalPump = new _BRTP[2];
			for (i = 0; i < 12; i++)
			{
				Aerator[i] = new _BRTP((BRTP*)((byte*)BR + i));
			}
			for (i = 0; i < 2; i++)
			{
				BuoyTestPump[i] = new _BRTP((BRTP*)((byte*)BR + 12 + i));
				BuoyCalPump[i] =  new _BRTP((BRTP*)((byte*)BR + 14 + i));				
			}
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private unsafe void ReleaseNative()
		{
			Marshal.FreeHGlobal(new IntPtr(BR));
			BR = null;
		}

		#endregion

		/// <summary>
		/// SizeOf the structure
		/// </summary>
		public static unsafe int SizeOf()
		{
			int i = sizeof(BREAKER);
		
			return i;
		}

		/// <summary>
		/// Fill structure from array
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			// The array must end exactly where the structure ends, so with offset 4 its length
			// must be 20; any other length throws before anything is copied.
			if (ByteArray.Length != (offset + SizeOf()))
				throw new System.Exception("Length must be " + sizeof(BREAKER));

			IntPtr ptr = new IntPtr(BR);
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr, SizeOf());
		}

		/// <summary>
		/// ArrayFromStruct
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			// Returns a fresh 16-byte copy, so later writes to the buffer do not reach it.
			byte[] Ret = new byte[SizeOf()];
			IntPtr ptr = new IntPtr(BR);
			System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, SizeOf());	
			return Ret;
		}

		#region IDisposable Members

		/// <summary>
		/// Both branches end in ReleaseNative, so the buffer is freed whichever flag is passed.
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
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
