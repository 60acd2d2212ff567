using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	/// <summary>
	/// Size=8 pads each entry to 8 bytes even though KWH fills only 4 of them. The count of twelve
	/// makes the block 96 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1, Size=8)]
	public struct KWHours
	{
		public int KWH;
	}
	namespace Norvizo93
	{
		/// <summary>
		/// Size=54 makes the block 54 bytes although the named fields fill only the first 8. The
		/// accessors in R93Status read only bytes 0 to 7.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=54)]
		public struct _NorvizoStatus
		{
			public byte Status;
			public byte Switches;
			public byte DO1;
			public byte DO2;
			public byte Temp1;
			public byte Temp2;
			public byte TestPump;
			public byte CalPump;
		}
	}
	/// <summary>
	/// KWH
	/// </summary>
	public class KWH : IDisposable
	{
		public _Item[]			Aerator;
		public unsafe KWHours	*kwh;

		public class _Item
		{
			unsafe KWHours		*MyPtr;
			int					Aerator;
					
			/// <summary>
			/// Keeps the base pointer and its aerator index. The index is kept, not used to move
			/// the pointer.
			/// </summary>
			public unsafe _Item(KWHours *ptr, int A)
			{
				MyPtr	= ptr;
				Aerator	= A;
			}

			public unsafe _Item()
			{	
			}
		}

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// KWH
		/// </summary>
		public unsafe KWH(byte[] ByteArray, int offset)
		{
			int i;
			
			kwh = (KWHours*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _Item[12];
			for (i = 0; i < 12; i++)
			{
				Aerator[i] = new _Item(kwh, i);
			}
			FillFromArray(ByteArray, offset);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.KWH"/> class.
		/// </summary>
		public unsafe KWH()
		{
			int i;
			
			kwh = (KWHours*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			
			Aerator = new _Item[12];
			for (i = 0; i < 12; i++)
			{
				Aerator[i] = new _Item(kwh, i);
			}
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private unsafe void ReleaseNative()
		{
			Marshal.FreeHGlobal(new IntPtr(kwh));
			kwh = null;
		}
		
		#endregion

		/// <summary>
		/// SizeOf the structure
		/// </summary>
		public static unsafe int SizeOf()
		{
			int i = sizeof(KWHours) * 12;
		
			return i;
		}

		/// <summary>
		/// Fill structure from array
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			if (ByteArray.Length != offset + SizeOf())
				throw new System.Exception("Length must be " + SizeOf());

			IntPtr ptr = new IntPtr(kwh);
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr, SizeOf());
		}

		/// <summary>
		/// ArrayFromStruct
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			byte[] Ret = new byte[SizeOf()];
			IntPtr ptr = new IntPtr(kwh);
			System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, SizeOf());	
			return Ret;
		}

		#region IDisposable Members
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

	/// <summary>
	/// ModeSet
	/// </summary>
	public class ModeSet : IDisposable
	{
		/// <summary>
		/// Type description
		/// </summary>
		public enum Type : int
		{
			/// <summary>
			/// Maintenance
			/// </summary>
			Maintenance = (int)'M',
			/// <summary>
			/// Seine
			/// </summary>
			Seine = (int)'S',
			/// <summary>
			/// Off
			/// </summary>
			Off = 0
		}

		/// <summary>
		/// State
		/// </summary>
		public enum State : int
		{
			/// <summary>
			/// ON
			/// </summary>
			On = 1,
			/// <summary>
			/// OFF
			/// </summary>
			Off = 0
		}

		/// <summary>
		/// Type of mode
		/// </summary>
		public ModeSet.Type		SetType;
		
		/// <summary>
		/// State of mode
		/// </summary>
		public ModeSet.State	SetState;

		/// <summary>
		/// ToArray
		/// </summary>
		public byte[] ToArray()
		{
			// Two-byte command: the mode code, then 1 for on or 0 for off.
			byte[] Ret = new byte[2];
			Ret[0] = (byte)SetType;
			Ret[1] = (byte)SetState;
			return Ret;
		}

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// ModeSet
		/// </summary>
		public ModeSet(ModeSet.Type T, ModeSet.State S)
		{
			SetType = ModeSet.Type.Off;
			SetState = ModeSet.State.Off;
			SetType = T;
			SetState = S;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.ModeSet"/> class.
		/// </summary>
		public ModeSet()
		{
			SetType = ModeSet.Type.Off;
			SetState = ModeSet.State.Off;
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private void ReleaseNative()
		{
		}
		
		#endregion

		#region IDisposable Members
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

	/// <summary>
	/// SetTest
	/// </summary>
	public class SetTest : IDisposable
	{
		/// <summary>
		/// State description
		/// </summary>
		public enum State : int
		{
			/// <summary>
			/// None
			/// </summary>
			None = 0,
			/// <summary>
			/// Test
			/// </summary>
			Test = 1,
			/// <summary>
			/// Cal
			/// </summary>
			Cal = 2,
			/// <summary>
			/// RockPumps
			/// </summary>
			RockPumps = 3
		}

		/// <summary>
		/// Buoy id
		/// </summary>
		public int			Buoy;
		/// <summary>
		/// SetState
		/// </summary>
		public SetTest.State SetState;

		/// <summary>
		/// ToArray
		/// </summary>
		public byte[] ToArray()
		{
			// Two-byte command: the buoy id, truncated to one byte, then the test state 0 to 3.
			byte[] Ret = new byte[2];
			Ret[0] = (byte)Buoy;
			Ret[1] = (byte)SetState;
			return Ret;
		}

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// SetTest
		/// </summary>
		public SetTest(int buoy,	SetTest.State S)
		{
			Buoy = 0;
			SetState = SetTest.State.None;
			Buoy = buoy;
			SetState = S;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.SetTest"/> class.
		/// </summary>
		public SetTest()
		{
			Buoy = 0;
			SetState = SetTest.State.None;
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private void ReleaseNative()
		{
		}

		#endregion
		#region IDisposable Members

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
	/// <summary>
	/// TimeSet
	/// </summary>
	public class TimeSet : IDisposable
	{
		private unsafe DATETIME	*DT;

		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// TimeSet
		/// </summary>
		public unsafe TimeSet(byte[] ByteArray, int offset)
		{
			DT = (DATETIME*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			FillFromArray(ByteArray, offset);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.TimeSet"/> class.
		/// </summary>
		public unsafe TimeSet()
		{
			DT = (DATETIME*)Marshal.AllocHGlobal(SizeOf()).ToPointer();			
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private unsafe void ReleaseNative()
		{
			Marshal.FreeHGlobal(new IntPtr(DT));
			DT = null;
		}

		#endregion

		/// <summary>
		/// SizeOf the structure
		/// </summary>
		public static unsafe int SizeOf()
		{
			int i = sizeof(DATETIME);

			return i;
		}

		/// <summary>
		/// TimeDate
		/// </summary>
		public unsafe DateTime TimeDate()
		{
			return UTLS.TimeConversion(*DT);
		}
		
		/// <summary>
		/// SetTime
		/// </summary>
		public unsafe void SetTime(DateTime dt)
		{
			// Layout of the first int, from low bit up: seconds 0–5, minutes 6–11, hour 12–16, day
			// 17–21, month 22–25, and years after 2000 in 26–31. For example, 2015-03-07 14:30:45
			// becomes 15<<26 | 3<<22 | 7<<17 | 14<<12 | 30<<6 | 45.
			*(int*)DT = (*(int*)DT & ~(31 << 17)) | ((dt.Day & 31) << 17);
			*(int*)DT = (*(int*)DT & ~(31 << 12)) | ((dt.Hour & 31) << 12);
			*(int*)DT = (*(int*)DT & ~(63 << 6)) | ((dt.Minute & 63) << 6);
			*(int*)DT = (*(int*)DT & ~(15 << 22)) | ((dt.Month & 15) << 22);
			*(int*)DT = (*(int*)DT & ~63) | (dt.Second & 63);
			*(int*)DT = (*(int*)DT & ~(63 << 26)) | (((dt.Year - 2000) & 63) << 26);
		}
		
		/// <summary>
		/// Fill structure from array
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			if (ByteArray.Length != offset + SizeOf())
				throw new System.Exception("Length must be " + SizeOf());

			IntPtr ptr = new IntPtr(DT);
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr, SizeOf());
		}

		/// <summary>
		/// ArrayFromStruct
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			byte[] Ret = new byte[SizeOf()];
			IntPtr ptr = new IntPtr(DT);
			System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, SizeOf());	
			return Ret;
		}

		#region IDisposable Members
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

	/// <summary>
	/// R93Status
	/// </summary>
	public class R93Status : IDisposable
	{
		/// <summary>
		/// ESTATE
		/// </summary>
		public enum ESTATE : int
		{
			/// <summary>
			/// None
			/// </summary>
			None = 0,
			/// <summary>
			/// E1
			/// </summary>
			E1,
			/// <summary>
			/// E2
			/// </summary>
			E2,
			/// <summary>
			/// E3
			/// </summary>
			E3,
			/// <summary>
			/// E4
			/// </summary>
			E4,
			/// <summary>
			/// UOV
			/// </summary>
			UOV,
			/// <summary>
			/// C1
			/// </summary>
			C1,
			/// <summary>
			/// C2
			/// </summary>
			C2,
			/// <summary>
			/// C3
			/// </summary>
			C3,
			/// <summary>
			/// ERSP
			/// </summary>
			ERSP,
			/// <summary>
			/// ERCP
			/// </summary>
			ERCP,
			/// <summary>
			/// DigitalInputError
			/// </summary>
			DigitalInputError,
			/// <summary>
			/// CABL
			/// </summary>
			CABL
		}

		/// <summary>
		/// Points at a 54-byte unmanaged block. The accessors below read it byte by byte at fixed
		/// offsets.
		/// </summary>
		public unsafe Norvizo93._NorvizoStatus*		Status;
		/// <summary>
		/// Four indicator colors, indexed 0 to 3 and started as Gray. Other indexes throw.
		/// </summary>
		private System.Enum[]					buttonColor;
		#region Constructors / Destructors/ Dispose
		/// <summary>
		/// R93Status
		/// </summary>
		public unsafe R93Status(byte[] ByteArray, int offset)
		{
			buttonColor = new System.Enum[4];
			for(int k = 0; k < 4; k++)
			{
				buttonColor[k] = UTLS.IndicatorColors.Gray;
			}
			Status = (Norvizo93._NorvizoStatus*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
			Module1.memset(Status, 0, (uint)SizeOf());
			FillFromArray(ByteArray, offset);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ZALNENO.R93Status"/> class.
		/// </summary>
		public unsafe R93Status()
		{
			buttonColor = new System.Enum[4];
			for(int k = 0; k < 4; k++)
			{
				buttonColor[k] = UTLS.IndicatorColors.Gray;
			}
			Status = (Norvizo93._NorvizoStatus*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
		}

		private void Destruct()
		{
			ReleaseNative();
		}
		
		private unsafe void ReleaseNative()
		{
			Marshal.FreeHGlobal(new IntPtr(Status));
			Status = null;
		}

		#endregion

		/// <summary>
		/// SizeOf the structure
		/// </summary>
		public static unsafe int SizeOf()
		{
			int i = sizeof(Norvizo93._NorvizoStatus);

			return i;
		}

		/// <summary>
		/// Fill structure from array
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			// Accepts arrays shorter than the record. Only ByteArray.Length - offset bytes are
			// copied, so a short reply refreshes the leading fields and leaves the rest as they
			// were.
			if (ByteArray.Length > offset + SizeOf())
				throw new System.Exception("Length must be <= " + SizeOf());

			IntPtr ptr = new IntPtr(Status);
			System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr, ByteArray.Length - offset);
		}

		/// <summary>
		/// ArrayFromStruct
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			byte[] Ret = new byte[SizeOf()];
			IntPtr ptr = new IntPtr(Status);
			System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, SizeOf());	
			return Ret;
		}

		/// <summary>
		/// ButtonColor
		/// </summary>
		public void ButtonColor(int Aerator, UTLS.IndicatorColors color)
		{
			buttonColor[Aerator] = color;
		}
		/// <summary>
		/// Button Color
		/// </summary>
		public System.Enum ButtonColor(int Aerator)
		{
			return buttonColor[Aerator];
		}
		/// <summary>
		/// ErrorStatus
		/// </summary>
		public unsafe ESTATE ErrorStatus
		{
			get
			{
				// The error code is the high nibble of byte 0, giving 0 to 15. Values above 12
				// have no ESTATE name.
				return (ESTATE)(byte)((*(byte*)Status >> 4) & 0x0f);
			}
		}
		/// <summary>
		/// Relay
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Relay")]
		public unsafe bool this[int value]
		{
			get
			{
				bool Ret = false;
				// The relays are bits 0, 1, 2 and 5 of byte 1. Any other index returns false
				// rather than throwing.
				switch(value)
				{
					case 0:
						Ret = ((byte)((*((byte*)Status + 1))  & 1) != 0);
						break;
					case 1:
						Ret = ((byte)((*((byte*)Status + 1) >> 1) & 1) != 0);
						break;
					case 2:
						Ret = ((byte)((*((byte*)Status + 1) >> 2) & 1) != 0);
						break;
					case 3:
						Ret = ((byte)((*((byte*)Status + 1) >> 5) & 1) != 0);
						break;
				}
				return Ret;
			}
		}
		/// <summary>
		/// DO
		/// </summary>
		public unsafe int DO
		{
			get
			{
				// Bytes 2 and 3, most significant byte first.
				return EndianSwap((byte*)Status + 2);
			}
		}

		/// <summary>
		/// Temp
		/// </summary>
		public unsafe int Temp
		{
			get
			{
				// Bytes 4 and 5, most significant byte first.
				return EndianSwap((byte*)Status + 4);
			}
		}

		/// <summary>
		/// TestPump
		/// </summary>
		public unsafe int TestPump
		{
			get
			{
				return *((byte*)Status + 6);
			}
		}
		
		/// <summary>
		/// CalPump
		/// </summary>
		public unsafe int CalPump
		{
			get
			{
				return *((byte*)Status + 7);
			}
		}
		/// <summary>
		/// Reads two bytes as a big-endian unsigned 16-bit value, 0 to 65535. For example, 0x01
		/// then 0x2C gives 300.
		/// </summary>
		private unsafe int EndianSwap(byte *Value)
		{
			ushort swapped = (ushort)(*Value << 8);
			swapped += *(Value + 1);
			return swapped;
		}

		#region IDisposable Members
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
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
