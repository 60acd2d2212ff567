/*
 * Keeps the configuration of every pond in one native memory block of fixed 424-byte records and
 * exposes each record through typed field accessors. The PondConfig constructor allocates the
 * block for a given pond count and builds one _Access per pond, each pointing at its own record,
 * so reads and writes through an accessor change the block directly. Whole-block and single-record
 * byte copies move that same memory to and from managed arrays, so a record filled through
 * FillFromArraySingle is exactly what Pond[n] reads afterwards. Dispose frees the block through
 * ReleaseNative.
 */
namespace ZALNENO
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Holds a native array of 424-byte pond records, one per pond, plus one _Access view per pond.
	/// Field layout by byte offset: name 0, aerator names 16 to 207, buoy names 208 to 239, PondID
	/// 240, low DO alarms 244 and 252, re-alarm points 260, telephone code 268, Norvizo low and high
	/// 272 to 303, flags 304 to 325, timer names 326 to 421, LogToCSV 422.
	/// </summary>
	public class PondConfig : IDisposable
	{
		/// <summary>
		/// Start of the native block; record n begins n * 424 bytes after it. ReleaseNative sets it
		/// to null.
		/// </summary>
		public unsafe _PondConfig* MyPondConfig;
		/// <summary>
		/// Counts ponds, not bytes; every whole-block size below is this value times 424.
		/// </summary>
		public int TotalLength;
		/// <summary>
		/// Indexed like the records: Pond[n] views record n.
		/// </summary>
		public PondConfig._Access[] Pond; 

		public unsafe PondConfig(int TotalPonds)
		{
			int index;
			int byteCount;
			// The unsigned compare sends a negative TotalPonds to the else branch as well as any
			// count above the bound.
			if ((uint)TotalPonds <= 10129639u)
			{
				byteCount = TotalPonds * 424;
			}
			else
			{
				// Through the uint cast below, -1 reaches Module1.@new as 0xFFFFFFFF.
				byteCount = -1;
			}
			// Nothing in this constructor writes the records, so they hold no set values until
			// ClearAll, CopyIn or a Fill method writes them.
			this.MyPondConfig = (_PondConfig*)Module1.@new((uint)byteCount);
			// One accessor per pond, so the array length always equals TotalLength.
			this.Pond = new PondConfig._Access[TotalPonds];
			this.TotalLength = TotalPonds;
			for (index = 0; index < TotalPonds; index++)
			{
				// Each accessor gets its own 424-byte slice of the shared block. Pond 2, for
				// example, starts at byte 848. The accessors do not own the memory, so none may be
				// used after ReleaseNative.
				this.Pond[index] = new PondConfig._Access((_PondConfig*)((byte*)this.MyPondConfig + index * 424));
			}
		}

		private void Destruct()
		{
			this.ReleaseNative();
		}

		/// <summary>
		/// Frees the block and nulls this pointer, but each _Access keeps its own copy of the old
		/// address.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			Module1.delete((void*)this.MyPondConfig);
			this.MyPondConfig = null;
		}

		/// <summary>
		/// Whole block in bytes, e.g. 3 ponds give 1272.
		/// </summary>
		public int SizeOf()
		{
			return this.TotalLength * 424;
		}

		public static int SizeOfSingle()
		{
			return 424;
		}

		/// <summary>
		/// Writes one record from a 424-byte array; Location 3 lands at byte 1272, the record that
		/// Pond[3] views.
		/// </summary>
		public unsafe void FillFromArraySingle(byte[] ByteArray, int Location)
		{
			if (ByteArray.Length != 424)
			{
				throw new Exception("Length must be " + 424);
			}
			System.IntPtr IpDest = new System.IntPtr((void*)((byte*)this.MyPondConfig + Location * 424));
			Marshal.Copy(ByteArray, 0, IpDest, 424);
		}

		/// <summary>
		/// Gives the same bytes that Pond[Location].CopyOut returns.
		/// </summary>
		public unsafe byte[] ArrayFromStructSingle(int Location)
		{
			byte[] ByteArray = new byte[424];
			System.IntPtr IpSrc = new System.IntPtr((void*)((byte*)this.MyPondConfig + Location * 424));
			Marshal.Copy(IpSrc, ByteArray, 0, 424);
			return ByteArray;
		}

		/// <summary>
		/// Replaces every record at once from the block's first byte; the array must hold exactly
		/// TotalLength records, e.g. 848 bytes for 2 ponds.
		/// </summary>
		public unsafe void FillFromArray(byte[] ByteArray, int Location)
		{
			if (ByteArray.Length != this.TotalLength * 424)
			{
				throw new Exception("Length must be " + this.TotalLength * 424);
			}
			System.IntPtr IpDest = new System.IntPtr((void*)this.MyPondConfig);
			Marshal.Copy(ByteArray, 0, IpDest, this.TotalLength * 424);
		}

		/// <summary>
		/// Snapshot of the whole block; passing it back to FillFromArray restores all records.
		/// </summary>
		public unsafe byte[] ArrayFromStruct()
		{
			byte[] ByteArray = new byte[this.TotalLength * 424];
			System.IntPtr IpSrc = new System.IntPtr((void*)this.MyPondConfig);
			Marshal.Copy(IpSrc, ByteArray, 0, this.TotalLength * 424);
			return ByteArray;
		}

		/// <summary>
		/// Both branches end in ReleaseNative. disposing only decides whether it is reached through
		/// Destruct().
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
            {
				this.Destruct();
				return;
			}
			this.ReleaseNative();
		}

		/// <summary>
		/// Dispose(true) reaches ReleaseNative through Destruct; SuppressFinalize tells the runtime
		/// not to run a finalizer for this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// View over one record. It holds only an address, so every member reads and writes the
		/// shared block in place, and the record layout is fixed by the offsets used below.
		/// </summary>
		public class _Access
		{
			unsafe _PondConfig* PC;

			public unsafe _Access(_PondConfig* Config)
			{
				PC = Config;
			}

			/// <summary>
			/// Overwrites the whole record from exactly 424 bytes; any other length throws before
			/// anything is written.
			/// </summary>
			public unsafe byte[] CopyIn
			{
				set
				{
					if (value.Length != 424)
					{
						throw new Exception("Length must be " + 424);
					}
					IntPtr IpDest = new IntPtr((void*)PC);
					Marshal.Copy(value, 0, IpDest, 424);
				}
			}

			/// <summary>
			/// Returns a fresh copy, so changing the returned array does not change the record.
			/// </summary>
			public unsafe byte[] CopyOut
			{
				get
				{
					byte[] ByteArray = new byte[424];
					IntPtr IpSrc = new IntPtr((void*)PC);
					Marshal.Copy(IpSrc, ByteArray, 0, 424);
					return ByteArray;
				}
			}

			/// <summary>
			/// Zeroes all 424 bytes, which makes every flag false and every int field 0.
			/// </summary>
			public unsafe void ClearAll()
			{
				Module1.memset((void*)PC, 0, 424U);
			}

			public unsafe bool Enabled
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					// Any non-zero byte reads as true, including values other than 1 that arrive
					// through CopyIn.
					return (*((byte*)PC + 304) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 304) = value;
				}
			}

			public unsafe string Name
			{
				get
				{
					// The name starts at offset 0; UTLS.ConvertString converts in both directions.
					return UTLS.ConvertString((sbyte*)PC);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC);
				}
			}

			public unsafe string Pond_ID
			{
				get
				{
					string Name;
					// The flag at byte 307 (Norvizo9300) selects the format. When it is set, the ID
					// at byte 240 is shown in decimal. Otherwise UTLS.ConvFrom3 formats it.
					if (*((byte*)PC + 307) != 0)
					{
						// A PondID of 1234 gives "1234" here.
						Name = Convert.ToString(*(int*)((byte*)PC + 240));
					}
					else
					{
						Name = UTLS.ConvFrom3(*(int*)((byte*)PC + 240));
					}
					return Name;
				}
			}

			public unsafe string Pond_ID_Hex
			{
				get
				{
					string StrHex = null;
					// Base-16 Convert.ToString yields lowercase digits, hence the ToUpper; PondID
					// 255 gives "0xFF", and a negative ID such as -1 gives its two's-complement
					// form "0xFFFFFFFF".
					StrHex = Convert.ToString(*(int*)((byte*)PC + 240), 16);
					StrHex = StrHex.ToUpper();
					return "0x" + StrHex;
				}
			}

			public unsafe bool InService
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 306) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 306) = value;
				}
			}

			public unsafe bool Norvizo9300
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 307) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 307) = value;
				}
			}

			public unsafe bool Amps9300
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 308) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 308) = value;
				}
			}

			/// <summary>
			/// Aerator1 to Aerator12 are fixed-name views of the 16-byte name slots at 16, 32, up
			/// to 192; get_AeratorName(0) reads this same slot.
			/// </summary>
			public unsafe string Aerator1
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 16);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 16);
				}
			}

			/// <summary>
			/// EA1 to EA12 are the flags at 309 to 320, the same bytes that get_EnabledAerators(0)
			/// to (11) use.
			/// </summary>
			public unsafe bool EA1
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 309) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 309) = value;
				}
			}

			public unsafe string Aerator2
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 32);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 32);
				}
			}

			public unsafe bool EA2
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 310) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 310) = value;
				}
			}

			public unsafe string Aerator3
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 48);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 48);
				}
			}

			public unsafe bool EA3
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 311) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 311) = value;
				}
			}

			public unsafe string Aerator4
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 64);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 64);
				}
			}

			public unsafe bool EA4
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 312) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 312) = value;
				}
			}

			public unsafe string Aerator5
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 80);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 80);
				}
			}

			public unsafe bool EA5
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 313) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 313) = value;
				}
			}

			public unsafe string Aerator6
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 96);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 96);
				}
			}

			public unsafe bool EA6
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 314) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 314) = value;
				}
			}

			public unsafe string Aerator7
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 112);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 112);
				}
			}

			public unsafe bool EA7
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 315) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 315) = value;
				}
			}

			public unsafe string Aerator8
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 128);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 128);
				}
			}

			public unsafe bool EA8
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 316) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 316) = value;
				}
			}

			public unsafe string Aerator9
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 144);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 144);
				}
			}

			public unsafe bool EA9
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 317) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 317) = value;
				}
			}

			public unsafe string Aerator10
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 160);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 160);
				}
			}

			public unsafe bool EA10
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 318) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 318) = value;
				}
			}

			public unsafe string Aerator11
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 176);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 176);
				}
			}

			public unsafe bool EA11
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 319) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 319) = value;
				}
			}

			public unsafe string Aerator12
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 192);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 192);
				}
			}

			public unsafe bool EA12
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 320) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 320) = value;
				}
			}

			public unsafe string Buoy1
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 208);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 208);
				}
			}

			public unsafe string Buoy2
			{
				get
				{
					return UTLS.ConvertString((sbyte*)PC + 224);
				}
				set
				{
					UTLS.ConvertString(value, (sbyte*)PC + 224);
				}
			}

			/// <summary>
			/// B2 and UseBuoy2 both read and write byte 305, so setting one changes the other.
			/// </summary>
			public unsafe bool B2
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 305) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 305) = value;
				}
			}

			public unsafe bool Logging
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 323) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 323) = value;
				}
			}

            public unsafe bool CO2
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get
                {
                    return (*((byte*)PC + 325) != 0);
                }
                [param: MarshalAs(UnmanagedType.U1)]
                set
                {
                    *(bool*)((byte*)PC + 325) = value;
                }
            }

            public unsafe bool UseRepeater
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 324) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 324) = value;
				}
			}

			public unsafe bool UseBuoy2
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 305) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 305) = value;
				}
			}

			/// <summary>
			/// Two ints at 260 and 264 for index 0 and 1; index 2 lands on TelephoneCode at 268.
			/// </summary>
			public unsafe int get_ReAlarmPoint(int value)
			{
				return *(int*)((byte*)PC + 260 + value * 4);
			}

			public unsafe void set_ReAlarmPoint(int value, int AlarmPoint)
			{
				*(int*)((byte*)PC + 260 + value * 4) = AlarmPoint;
			}

			/// <summary>
			/// An int at 268, directly after the two re-alarm points.
			/// </summary>
			public unsafe int TelephoneCode
			{ 
				get
				{
					return *(int*)((byte*)PC + 268);
				}
				set
				{
					*(int*)((byte*)PC + 268) = value;
				}
			}

			/// <summary>
			/// The raw ID that Pond_ID and Pond_ID_Hex only format; setting it changes both.
			/// </summary>
			public unsafe int PondID
			{
				get
				{
					return *(int*)((byte*)PC + 240);
				}
				set
				{
					*(int*)((byte*)PC + 240) = value;
				}
			}

			public unsafe bool DailySMS
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 321) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 321) = value;
				}
			}

			public unsafe bool OnetimeSMS
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return (*((byte*)PC + 322) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 322) = value;
				}
			}

			/// <summary>
			/// LowDoAlarm at 244 and IntLowDoAlarm at 252 are separate ints, and neither accessor
			/// touches the other.
			/// </summary>
			public unsafe int LowDoAlarm
			{
				get
				{
					return *(int*)((byte*)PC + 244);
				}
				set
				{
					*(int*)((byte*)PC + 244) = value;
				}
			}

			public unsafe int IntLowDoAlarm
			{
				get
				{
					return *(int*)((byte*)PC + 252);
				}
				set
				{
					*(int*)((byte*)PC + 252) = value;
				}
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public unsafe bool get_EnabledAerators(int Aerator)
			{
				// Aerator is zero-based: 0 reads byte 309 (EA1), 11 reads 320 (EA12).
				return *((byte*)PC + 309 + Aerator) != 0;
			}

			public unsafe void set_EnabledAerators(int Aerator, [MarshalAs(UnmanagedType.U1)] bool value)
			{
				*(bool*)((byte*)PC + 309 + Aerator) = value;
			}

			public unsafe string get_AeratorName(int Aerator)
			{
				// Slots are 16 bytes apart, so Aerator 2 reads offset 48, the Aerator3 slot.
				return UTLS.ConvertString((sbyte*)PC + 16 + Aerator * 16);
			}

			public unsafe void set_AeratorName(int Aerator, string value)
			{
				UTLS.ConvertString(value, (sbyte*)PC + 16 + Aerator * 16);
			}

			public unsafe string get_BuoyName(int Buoy)
			{
				// Buoy 0 reads offset 208 (Buoy1), Buoy 1 reads 224 (Buoy2).
				return UTLS.ConvertString((sbyte*)PC + Buoy * 16 + 208);
			}

			public unsafe void set_BuoyName(int Buoy, string value)
			{
				UTLS.ConvertString(value, (sbyte*)PC + Buoy * 16 + 208);
			}

			public unsafe string get_TimerNickName(int Timer)
			{
				// Six 16-byte slots from 326; Timer 5 starts at 406, and that last slot ends at
				// 421.
				return UTLS.ConvertString((sbyte*)PC + Timer * 16 + 326);
			}

			public unsafe void set_TimerNickName(int Timer, string value)
			{
				UTLS.ConvertString(value, (sbyte*)PC + Timer * 16 + 326);
			}

			public unsafe bool LogToCSV
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					// The last flag in the record; like the others, any non-zero byte reads as
					// true.
					return (*((byte*)PC + 422) != 0);
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					*(bool*)((byte*)PC + 422) = value;
				}
			}

			public unsafe int get_NorvizoLow(int Aerator)
			{
				// Four ints at 272 to 287, indexes 0 to 3. Index 4 reaches the NorvizoHigh ints at
				// 288.
				return *(int*)((byte*)PC + 272 + Aerator * 4);
			}

			public unsafe void set_NorvizoLow(int Aerator, int value)
			{
				*(int*)((byte*)PC + 272 + Aerator * 4) = value;
			}

			/// <summary>
			/// IndexerName makes this indexer appear to other .NET languages as the indexed
			/// property NorvizoHigh, while C# uses accessor[i]. Index 1 reads the int at 292, and
			/// indexes 0 to 3 cover 288 to 303.
			/// </summary>
			[IndexerName("NorvizoHigh")]
			public unsafe int this[int Aerator]
			{
				get
				{
					return *(int*)((byte*)PC + 288 + Aerator * 4);
				}
				set
				{
					*(int*)((byte*)PC + 288 + Aerator * 4) = value;
				}
			}
		}
	}
}
