/*
 * Keeps a ring of 3072 fixed 48-byte log records in one native block and exposes each record
 * through pointer-based view objects. The constructor allocates the block and builds Log, one
 * _LogView per slot in slot order. The Set...ReadLog methods then fill LogOrd with views ordered
 * from a chosen slot backwards, wrapping at the ring size. FillFromArray and ArrayFromStruct move
 * the whole block to and from byte arrays, while ArrayFromLogOrd exports records in LogOrd order.
 * The nested classes read and write fields at fixed byte offsets in a record, and all of them
 * point into the same memory, so a write through one view shows in every other.
 */
using System;
using static ZALNENO.Module1;
using static ZALNENO.UTLS;

namespace ZALNENO		//Computer Amps Log
{
	public class ComputerLog : IDisposable
	{
		/// <summary>
		/// Start of the native block of 3072 × 48 = 147456 bytes; Dispose frees it and sets it to
		/// null.
		/// </summary>
		private unsafe COMP_AMP_LOG* Ptr;
		/// <summary>
		/// Views in slot order: Log[i] covers bytes i*48 to i*48+47 and has Pos = i.
		/// </summary>
		public _LogView[] Log;
		/// <summary>
		/// The same memory viewed in walk order; entries stay null until one of the Set...ReadLog
		/// methods runs, and ArrayFromLogOrd needs them filled.
		/// </summary>
		public _LogView[] LogOrd;
		/// <summary>
		/// Record count used by the byte-array copies, set to 3072 by the constructor.
		/// </summary>
		public int ThisLength;

		public unsafe ComputerLog()
			: base()
		{
			Ptr = (COMP_AMP_LOG*)@new(48 * 3072);
			int i;
			Log = new _LogView[3072];
			LogOrd = new _LogView[3072];
			i = 0;
			while (i < 3072)
			{
				// Each view gets the slot address Ptr + i*48 (slot 2 starts at byte 96) and its
				// slot index as Pos, which the Valid checks use to look up the date expected for
				// that slot.
				Log[i] = new _LogView((COMP_AMP_LOG*)((IntPtr)Ptr + (i * 48)), i);
				i += 1;
			}

			ThisLength = 3072;
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			delete(Ptr);
			Ptr = null;
		}

		/// <summary>
		/// Matches the 48 used for every record offset in this class.
		/// </summary>
		public static int SizeOfSingle()
		{
			return 48;
		}

		public unsafe void SetQuarozaReadLog()
		{
			int i, l;
			DateTime A;

			A = DateTime.Now;
			// The slot for one minute before now starts the list, so LogOrd[0] is that slot rather
			// than the slot for the current time.
			l = GetQuarozaSlotFromDate(A.AddMinutes(-1)); // Get last slot written to.
			                                             // set Ls to dataslot data
			i = 0;
			while (i < 3072)
			{
				// Walk backwards and wrap: with l = 5, i = 5 gives slot 0 and i = 6 gives -1 +
				// 3072 = 3071, so for any l from 0 to 3071 every slot appears exactly once.
				int s = l - i;
				if (s < 0) s += 3072;
				                             // set ls to offset pointer by s * size of each slot
				LogOrd[i] = new _LogView((COMP_AMP_LOG*)((IntPtr)Ptr + (s * 48)), s);
				i += 1;
			}
		}

		/// <summary>
		/// Same as SetQuarozaReadLog, but it starts from the slot for the current time. That slot
		/// may still be filling.
		/// </summary>
		public unsafe void SetQuarozaReadLogIm()
		{
			int i, l;
			int s;

			l = GetQuarozaSlotFromDate(DateTime.Now); // Get last slot written to.
			// The current slot is placed first on its own, so the loop below starts at i = 1; the
			// result is the same as running the loop from 0.
			LogOrd[0] = new _LogView((COMP_AMP_LOG*)(((IntPtr)Ptr) + (l * 48)), l);
			// set Ls to dataslot data
			i = 1;
			while (i < 3072)
			{
				s = l - i;
				if (s < 0) s += 3072;
				                             // set ls to offset pointer by s * size of each slot
				LogOrd[i] = new _LogView((COMP_AMP_LOG*)(((IntPtr)Ptr) + (s * 48)), s);
				i += 1;
			}
		}

		/// <summary>
		/// The Norvizo ring uses only the first 2304 of the 3072 slots. LogOrd entries 2304 and
		/// above are not touched here and keep whatever they held before.
		/// </summary>
		public unsafe void SetNorvizoReadLog()
		{
			int i, l;
			DateTime A;

			A = DateTime.Now;
			l = GetNorvizoSlotFromDate(A.AddMinutes(-1)); // Get last slot written to.
			                                            // set Ls to dataslot data
			i = 0;
			while (i < 2304)
			{
				int s = l - i;
				// Wrap at 2304, not 3072: with l = 0, i = 1 gives slot 2303, so only slots 0 to
				// 2303 are visited.
				if (s < 0) s += 2304;
				                               // set ls to offset pointer by s * size of each slot
				LogOrd[i] = new _LogView((COMP_AMP_LOG*)(((IntPtr)Ptr) + (s * 48)), s);
				i += 1;
			}
		}

		public unsafe void SetNorvizoReadLogIm()
		{
			int i, l;
			int s;

			// Same walk as SetNorvizoReadLog, but starting from the slot for the current time.
			l = GetNorvizoSlotFromDate(DateTime.Now);   // Get last slot written to.
														// set Ls to dataslot data
			i = 0;
			while (i < 2304)
			{
				s = l - i;
				if (s < 0) s += 2304;
				                               // set ls to offset pointer by s * size of each slot
				LogOrd[i] = new _LogView((COMP_AMP_LOG*)(((IntPtr)Ptr) + (s * 48)), s);
				i += 1;
			}
		}

		public unsafe void FillFromArray(byte[] ByteArray)
		{
			// Only a full image of exactly 147456 bytes is accepted; any other length throws
			// before anything is copied.
			if (ByteArray.Length != (ThisLength * 48))
			{
				throw new Exception("Length must be " + (ThisLength * 48));
			}
			else
			{
				IntPtr RecvPtr = new IntPtr(Ptr);
				System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, RecvPtr, ThisLength * 48);
			}
		}

		public unsafe byte[] ArrayFromStruct()
		{
			// Copies the block in slot order, independent of how LogOrd is arranged.
			byte[] result = new byte[ThisLength * 48];
			IntPtr SendPtr = new IntPtr(Ptr);
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, 0, ThisLength * 48);
			return result;
		}

		public unsafe byte[] ArrayFromLogOrd(int LogCount)
		{
			int i;
			byte[] result = null;
			// A count above 3072 is cut to 3072; zero returns an empty array, and a negative count
			// makes the array allocation throw.
			if (LogCount > ThisLength)
			{
				LogCount = ThisLength;
			}
			result = new byte[LogCount * 48];
			i = 0;
			while (i < LogCount)
			{
				// Each record is copied from the slot its LogOrd view points at, so output record
				// i is walk position i, not slot i.
				IntPtr SendPtr = new IntPtr(LogOrd[i].UpPtr);
				System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, i * 48, 48);
				i += 1;
			}
			return result;
		}

		/// <summary>
		/// Both branches free the native block; the views in Log and LogOrd keep raw pointers into
		/// it and must not be used afterwards.
		/// </summary>
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool Disposing)
		{
			if (Disposing)
			{
				Destruct();
			}
			else
			{
				// Included in case of Finalize
				ReleaseNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Views one 16-bit word: bit 15 is the ON flag and bits 0 to 14 the Amps value, so raw
		/// word 0x8123 reads ON true and Amps 291.
		/// </summary>
		public class _View
		{
			private unsafe _CompMotor* UpPtr;       //Pointer Start for structure

			public unsafe _View(_CompMotor* ptr) : base()
			{
				UpPtr = ptr;
			}

			public unsafe bool ON
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((ushort)((*(ushort*)UpPtr >> 15) & ((1)))) != 0) ? true : false);
				}
				// The setter keeps bits 0 to 14 (mask 32767) and rewrites only bit 15.
				[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				set
				{
					*((short*)UpPtr) = ((short)((((*(ushort*)UpPtr) & 32767)) | ((((ushort)(value ? 1 : 0)) & ((1))) << 15)));
				}
			}
			public unsafe int Amps
			{
				get
				{
					return ((((ushort)((*(ushort*)UpPtr >> 0) & ((~((~0) << 15))))) >> 0));
				}
				// The setter keeps bit 15 and stores only the low 15 bits of value, so 40000 is
				// stored as 40000 - 32768 = 7232.
				set
				{
					*((short*)UpPtr) = ((short)(((((*(ushort*)UpPtr) & (~(((1 << 15) - 1))))) | ((((ushort)(value)) & ((~((~0) << 15)))) << 0))));
				}
			}
		}

		/// <summary>
		/// Views one 16-bit word, read and written unchanged.
		/// </summary>
		public class _ViewInt
		{
			private unsafe ushort* UpPtr;       //Pointer Start for structure

			public unsafe _ViewInt(ushort* ptr) : base()
			{
				UpPtr = ptr;
			}

			public unsafe ushort Value
			{
				get
				{
					return *((ushort*)UpPtr);
				}
				set
				{
					*((ushort*)UpPtr) = value;
				}
			}
		}

		/// <summary>
		/// Reads a record in the Norvizo layout: the date at offset 0, pump current at 28, oxygen
		/// at 36, temperature at 40 and the unit flag at bit 0 of byte 44.
		/// </summary>
		public class _NorvizoInterface
		{
			private unsafe COMP_AMP_LOG* Ptr;

			public unsafe _NorvizoInterface(COMP_AMP_LOG* UpPtr)
				: base()
			{
				Ptr = UpPtr;
			}

			public unsafe double DissolvedOxygen
			{
				get
				{
					// Raw word divided by 10: raw 85 gives 8.5.
					return (double)(*((ushort*)((IntPtr)Ptr + 36))) / 10;
				}
			}

			public unsafe int WaterTemp
			{
				get
				{
					int result = 0;
					// Bit 0 of byte 44 set returns the raw word as is; clear converts with integer
					// arithmetic, so raw 26 gives 26*9 = 234, /5 = 46 (46.8 truncated), +32 = 78.
					if (((int)((*(byte*)((IntPtr)Ptr + 44)) & 1) != 0))
					{
						//Celcius
						result = *((ushort*)((IntPtr)Ptr + 40));
					}
					else
					{
						result = ((*((ushort*)((IntPtr)Ptr + 40))) * 9 / 5) + 32;
					}
					return result;
				}
			}

			public unsafe double PumpAmps
			{
				get
				{
					// Low 15 bits of the word at 28 divided by 100, so bit 15 is ignored; raw 1234
					// gives 12.34.
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 28) >> 0) & ((~((~0) << 15)))))) / 100;
				}
			}

			public unsafe string Date
			{
				get
				{
					string result = null;
					// Date and Time both decode the DATETIME at offset 0 and format it with the
					// current culture's short patterns.
					DateTime d = TimeConversion(*(DATETIME*)Ptr);
					result = d.ToShortDateString();
					return result;
				}
			}

			public unsafe string Time
			{
				get
				{
					string result = null;
					DateTime d = TimeConversion(*(DATETIME*)Ptr);
					result = d.ToShortTimeString();
					return result;
				}
			}
		}

		/// <summary>
		/// Reads a record as a table of currents: twelve words at offsets 4 to 26 divided by 10,
		/// then four words at 28 to 34 divided by 100.
		/// </summary>
		public class _AmpsInterface
		{
			private unsafe COMP_AMP_LOG* Ptr;

			public unsafe _AmpsInterface(COMP_AMP_LOG* UpPtr)
				: base()
			{
				Ptr = UpPtr;
			}

			public unsafe double Amp1
			{
				get
				{
					// Bit 15, which _View treats as the ON flag, is masked off: raw 0x80FA gives
					// 250 / 10 = 25.0.
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 4) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp2
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 6) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp3
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 8) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp4
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 10) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp5
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 12) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp6
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 14) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp7
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 16) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp8
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 18) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp9
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 20) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp10
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 22) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp11
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 24) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Amp12
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 26) >> 0) & ((~((~0) << 15)))))) / 10;
				}
			}

			public unsafe double Bamp1T
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 28) >> 0) & ((~((~0) << 15)))))) / 100;
				}
			}

			/// <summary>
			/// T and C values interleave: offsets 28 and 30 are Bamp1T and Bamp2T, 32 and 34 are
			/// Bamp1C and Bamp2C, matching the BT and BC arrays of _LogView.
			/// </summary>
			public unsafe double Bamp1C
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 32) >> 0) & ((~((~0) << 15)))))) / 100;
				}
			}

			public unsafe double Bamp2T
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 30) >> 0) & ((~((~0) << 15)))))) / 100;
				}
			}

			public unsafe double Bamp2C
			{
				get
				{
					return (double)(((ushort)((*(ushort*)((IntPtr)Ptr + 34) >> 0) & ((~((~0) << 15)))))) / 100;
				}
			}

			public unsafe string Date
			{
				get
				{
					string result = null;
					DateTime d = TimeConversion(*(DATETIME*)Ptr);
					result = d.ToShortDateString();
					return result;
				}
			}

			public unsafe string Time
			{
				get
				{
					string result = null;
					DateTime d = TimeConversion(*(DATETIME*)Ptr);
					result = d.ToShortTimeString();
					return result;
				}
			}
		}

		/// <summary>
		/// Reads a record in the Quaroza layout: two oxygen values at 36 and 38, two temperatures
		/// at 40 and 42, in tenths of a degree Celsius, and aerator on flags in bit 15 of the words
		/// at 4 to 26.
		/// </summary>
		public class _QuarozaInterface
		{
			private unsafe COMP_AMP_LOG* Ptr;

			public unsafe _QuarozaInterface(COMP_AMP_LOG* UpPtr)
				: base()
			{
				Ptr = UpPtr;
			}

			public unsafe double DissolvedOxygen1
			{
				get
				{
					return (double)(*((ushort*)((IntPtr)Ptr + 36))) / 10;
				}
			}
			public unsafe string WaterTemp1
			{
				get
				{
					string result = null;
					float ValueTemp = *((ushort*)((IntPtr)Ptr + 40));
					if (((*(byte*)((IntPtr)Ptr + 44)) & 1) == 0)
					{
						// Because the raw value is in tenths, 320 is added rather than 32 before
						// dividing by 10: raw 250 gives 250*9/5 + 320 = 770, shown as 77.0°F.
						ValueTemp = (float)((((double)ValueTemp) * 9 / 5) + 320);
					}
					ValueTemp = (float)(ValueTemp / 10);
					if (((*(byte*)((IntPtr)Ptr + 44)) & 1) != 0)
					{
						// N1 gives one decimal place using the current culture's separators.
						result = string.Format("{0:N1}", ValueTemp) + "°C";
					}
					else
					{
						result = string.Format("{0:N1}", ValueTemp) + "°F";
					}
					return result;
				}
			}
			public unsafe double DissolvedOxygen2
			{
				get
				{
					return (double)(*((ushort*)((IntPtr)Ptr + 38))) / 10;
				}
			}

			public unsafe string WaterTemp2
			{
				get
				{
					string result = null;
					float ValueTemp = *((ushort*)((IntPtr)Ptr + 42));
					if (((*(byte*)((IntPtr)Ptr + 44)) & 1) == 0)
					{
						ValueTemp = (float)((((double)ValueTemp) * 9 / 5) + 320);
					}
					ValueTemp = (float)(ValueTemp / 10);
					if ((((*(byte*)((IntPtr)Ptr + 44)) & 1) != 0))
					{
						result = string.Format("{0:N1}", ValueTemp) + "°C";
					}
					else
					{
						result = string.Format("{0:N1}", ValueTemp) + "°F";
					}
					return result;
				}
			}

			public unsafe bool Aer1
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					// Each Aer flag is bit 15 of one aerator word, the same bit that _View.ON
					// reads through Aerator[0] to Aerator[11].
					return ((((*(ushort*)((IntPtr)Ptr + 4) >> 15) & 1) != 0) ? true : false);
				}
			}

			public unsafe bool Aer2
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 6) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer3
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 8) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer4
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 10) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer5
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 12) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer6
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 14) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer7
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 16) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer8
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 18) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer9
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 20) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer10
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 22) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer11
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 24) >> 15) & 1) != 0) ? true : false);
				}
			}
			public unsafe bool Aer12
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((((*(ushort*)((IntPtr)Ptr + 26) >> 15) & 1) != 0) ? true : false);
				}
			}
		}

		/// <summary>
		/// One record's window: the arrays split the record into per-field views, and Pos is the
		/// ring slot the view was built for.
		/// </summary>
		public class _LogView
		{
			public unsafe COMP_AMP_LOG* UpPtr;       //Pointer Start for structure
			public _View[] Aerator;
			public _View[] BT;
			public _View[] BC;
			public _ViewInt[] DO;
			public _ViewInt[] WT;
			public _NorvizoInterface NorvizoInterface;
			public _QuarozaInterface QuarozaInterface;
			public _AmpsInterface AmpsInterface;
			public int Pos;

			public unsafe _LogView(COMP_AMP_LOG* ptr, int Position)
				: base()
			{
				int i;
				UpPtr = ptr;
				Aerator = new _View[12]; // MAX aerator
				BT = new _View[2]; // MAX Buoys
				BC = new _View[2]; // MAX Buoys
				DO = new _ViewInt[2]; // MAX Buoys
				WT = new _ViewInt[2]; // MAX Buoys
				Pos = Position;
				NorvizoInterface = new _NorvizoInterface(UpPtr);
				QuarozaInterface = new _QuarozaInterface(UpPtr);
				AmpsInterface = new _AmpsInterface(UpPtr);

				i = 0;
				while (i < 12)
				{
					// Aerator words sit at 4, 6, ..., 26; Aerator[11] is at 4 + 22 = 26.
					Aerator[i] = new _View((_CompMotor*)((IntPtr)UpPtr + 4 + i * 2));
					i += 1;
				}
				i = 0;
				while (i < 2)
				{
					// For buoy i, BT is at 28+2i, BC at 32+2i, DO at 36+2i and WT at 40+2i, so
					// buoy 1 uses 30, 34, 38 and 42.
					BT[i] = new _View((_CompMotor*)((IntPtr)UpPtr + 28 + i * 2));
					BC[i] = new _View((_CompMotor*)((IntPtr)UpPtr + 32 + i * 2));
					DO[i] = new _ViewInt((ushort*)((IntPtr)UpPtr + 36 + i * 2));
					WT[i] = new _ViewInt((ushort*)((IntPtr)UpPtr + 40 + i * 2));
					i += 1;
				}
			}

			public unsafe DateTime TimeDate
			{
				get
				{
					// The getter decodes and the setter encodes the DATETIME at offset 0 through
					// the two TimeConversion overloads.
					return TimeConversion(*(DATETIME*)(UpPtr));
				}
				set
				{
					TimeConversion(value, (DATETIME*)UpPtr);
				}
			}

			public unsafe bool Celsius
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					return ((*(byte*)((IntPtr)UpPtr + 44)) & 1) != 0;
				}
				[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				set
				{
					*((sbyte*)((IntPtr)UpPtr + 44)) = (sbyte)((*((sbyte*)((IntPtr)UpPtr + 44))) & (254) | (value ? 1 : (byte)0));
				}
			}

			public unsafe bool QuarozaValid
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					bool result = false;
					DateTime d;
					TimeSpan t;   // holds the difference between the dates

					d = TimeConversion(*(DATETIME*)(UpPtr));
					t = GetQuarozaDateFromSlot(Pos) - d;
					// Valid only when the stored date lies strictly within 5 minutes either side
					// of the date for slot Pos; a record exactly 5 minutes off fails.
					if ((t.TotalMinutes < 5) && (t.TotalMinutes > -5)) result = true;
					else result = false;
					return result;
				}
				[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				set
				{
					// Setting true changes nothing; setting false overwrites the stored date with
					// now minus 32 days.
					if (!value)
					{
						DateTime d = DateTime.Now;
						TimeConversion(d.AddDays(-32), (DATETIME*)UpPtr);
					}
				}
			}

			/// <summary>
			/// Same check as QuarozaValid, against the Norvizo slot timing.
			/// </summary>
			public unsafe bool NorvizoValid
			{
				[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				get
				{
					bool result = false;
					DateTime d;
					TimeSpan t;   // holds the difference between the dates

					d = TimeConversion(*(DATETIME*)(UpPtr));
					t = GetNorvizoDateFromSlot(Pos) - d;
					if ((t.TotalMinutes < 5) && (t.TotalMinutes > -5)) result = true;
					else result = false;
					return result;
				}
				[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
				set
				{
					if (!value)
					{
						DateTime d = DateTime.Now;
						TimeConversion(d.AddDays(-32), (DATETIME*)UpPtr);
					}
				}
			}

			public unsafe byte[] CopyIn
			{
				set
				{
					// A block must be exactly one 48-byte record; other lengths throw and leave
					// the record unchanged.
					if (value.Length != 48)
					{
						throw new Exception("Length must be " + 48);
					}
					else
					{
						IntPtr RecvPtr = new IntPtr(UpPtr);
						System.Runtime.InteropServices.Marshal.Copy(value, 0, RecvPtr, 48);
					}
				}
			}

			public unsafe byte[] CopyOut
			{
				get
				{
					// Returns a copy, so changing the array does not change the record.
					byte[] result = new byte[48];
					IntPtr SendPtr = new IntPtr(UpPtr);
					System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, 0, 48);
					return result;
				}
			}

		}
	}
}
