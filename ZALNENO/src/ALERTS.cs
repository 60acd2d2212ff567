/*
 * Packs per-aerator and per-buoy alert flags into one 64-bit word held in unmanaged memory, which
 * can be loaded from an 8-byte array and copied out to one. Each same-named pair of public methods
 * reads or writes one flag by passing a fixed group number to AlertSet or AlertGet, which pick
 * that group's bit field. Group 0 uses LowBits bits 0–11, groups 1 to 10 use two-bit fields from
 * bit 12 upward, and group 11 uses HighBits bits 0–1. The other HighBits flags are tested
 * directly. Every constructor allocates the block and Dispose frees it and nulls the pointer, so
 * no accessor may be called after Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	public class ALERTS : IDisposable
	{
		/// <summary>
		/// AllBits overlaps both halves. On a little-endian machine LowBits is its low 32 bits and
		/// HighBits its high 32 bits, so a word written through Allbits or FillFromArray reads back
		/// field by field through the two Int32 views.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct _Alerts
		{
			[FieldOffset(0)]
			public UInt64 AllBits;
			[FieldOffset(0)]
			public Int32 LowBits;
			[FieldOffset(4)]
			public Int32 HighBits;
		}

		/// <summary>
		/// Points to the one 8-byte block owned by this instance. Every accessor reads and writes
		/// through it, and ReleaseNative frees it.
		/// </summary>
		unsafe _Alerts *Alerts;



        /// <summary>
        /// FillFromArray copies the 8 bytes at offset into the new block. It throws unless the
        /// array ends exactly at offset + 8.
        /// </summary>
        public unsafe ALERTS(Byte[] ByteArray, int offset)
        {
            Alerts = (_Alerts*)Marshal.AllocHGlobal(SizeOf());
            FillFromArray(ByteArray, offset);
        }

        /// <summary>
        /// Sets all 64 bits at once. For example, Fill = 0x0000001000000000 puts 0x10 into
        /// HighBits, so Barometer() returns true and every other flag reads false.
        /// </summary>
        public unsafe ALERTS(UInt64 Fill)
        {
            Alerts = (_Alerts*)Marshal.AllocHGlobal(SizeOf());
            Alerts->AllBits = Fill;
        }

        /// <summary>
        /// AllocHGlobal does not clear the block, so the flags hold leftover memory contents until
        /// FillFromArray or Allbits writes them.
        /// </summary>
        public unsafe ALERTS()
        {
            Alerts = (_Alerts*)Marshal.AllocHGlobal(SizeOf());
        }

        private void Destruct()
        {
            this.ReleaseNative();
        }

        /// <summary>
        /// Nulling Alerts after the free keeps later calls from reaching the released address
        /// through a stale pointer.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal((IntPtr)Alerts);
            Alerts = null;
        }



        /// <summary>
        /// The size of _Alerts in bytes (one UInt64). It is used for the allocation, the length
        /// check and both copies.
        /// </summary>
        public static int SizeOf()
        {
            return 8;
        }

        /// <summary>
        /// The check requires offset + 8 to equal the array length exactly, so the record must end
        /// the array: a 12-byte array is accepted only with offset 4. A null array fails at the
        /// Length read with NullReferenceException.
        /// </summary>
        public unsafe void FillFromArray(Byte[] ByteArray, Int32 offset)
        {
            if (ByteArray.Length != (offset + SizeOf()))
            {
                throw new Exception("Length must be " + SizeOf());
            }
            System.IntPtr ptr_Alerts = (IntPtr)Alerts;
            // The bytes are copied raw with no byte-order conversion, so the array holds AllBits
            // in the machine's own memory layout.
            System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr_Alerts, SizeOf());
        }

        /// <summary>
        /// Returns a new 8-byte copy on each call. Changing the returned array does not touch the
        /// flags.
        /// </summary>
        public unsafe Byte[] ArrayFromStruct()
        {
            byte[] ByteArray = new byte[SizeOf()];
            byte[] ArrayFromStruct;
            System.IntPtr ptr_Alerts = (IntPtr)Alerts;
            System.Runtime.InteropServices.Marshal.Copy(ptr_Alerts, ByteArray, 0, SizeOf());
            ArrayFromStruct = ByteArray;
            return ArrayFromStruct;
        }

        /// <summary>
        /// Group 0 takes Aerator directly as the bit number within LowBits bits 0–11, so Aerator
        /// 0–11 each own one flag. The &amp; 4095 in AlertSet masks away bits 12 and up, so Aerator
        /// 12–31 changes nothing.
        /// </summary>
        public void AeratorMid(int Aerator, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(0, Aerator, 1);
            }
            else
            {
                AlertSet(0, Aerator, 0);
            }
        }

        /// <summary>
        /// True only when Aerator is 0–11 and that LowBits bit is set. Indices 12–31 always read
        /// false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool AeratorMid(int Aerator)
        {
            return (AlertGet(0, Aerator) != 0);
        }

        /// <summary>
        /// Group 1 is LowBits bits 12–13, with Buoy 0 at bit 12 and Buoy 1 at bit 13. Only Buoy 0
        /// and 1 reach a bit, because the shifted mask is cut to its low two bits.
        /// </summary>
        public void TestMid(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(1, Buoy, 1);
            }
            else
            {
                AlertSet(1, Buoy, 0);
            }
        }

        /// <summary>
        /// Buoy 2 to 31 reads false, because 1 &lt;&lt; Buoy has no bit inside the two-bit field.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool TestMid(int Buoy)
        {
            return (AlertGet(1, Buoy) != 0);
        }

        /// <summary>
        /// Group 2 is LowBits bits 14–15: Buoy 0 is bit 14 and Buoy 1 is bit 15.
        /// </summary>
        public void CalMid(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(2, Buoy, 1);
            }
            else
            {
                AlertSet(2, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CalMid(int Buoy)
        {
            return (AlertGet(2, Buoy) != 0);
        }

        /// <summary>
        /// Group 3 is LowBits bits 16–17. For example, IntLowDo(1, true) sets bit 17 and leaves bit
        /// 16 as it was.
        /// </summary>
        public void IntLowDo(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(3, Buoy, 1);
            }
            else
            {
                AlertSet(3, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IntLowDo(int Buoy)
        {
            return (AlertGet(3, Buoy) != 0);
        }

        /// <summary>
        /// Group 4 is LowBits bits 18–19.
        /// </summary>
        public void BuoyService(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(4, Buoy, 1);
            }
            else
            {
                AlertSet(4, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool BuoyService(int Buoy)
        {
            return (AlertGet(4, Buoy) != 0);
        }

        /// <summary>
        /// Group 5 is LowBits bits 20–21.
        /// </summary>
        public void CableTemp(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(5, Buoy, 1);
            }
            else
            {
                AlertSet(5, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CableTemp(int Buoy)
        {
            return (AlertGet(5, Buoy) != 0);
        }

        /// <summary>
        /// Group 6 is LowBits bits 22–23.
        /// </summary>
        public void CableProbe(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(6, Buoy, 1);
            }
            else
            {
                AlertSet(6, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CableProbe(int Buoy)
        {
            return (AlertGet(6, Buoy) != 0);
        }

        /// <summary>
        /// Group 7 is LowBits bits 24–25.
        /// </summary>
        public void ProbeUnstable(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(7, Buoy, 1);
            }
            else
            {
                AlertSet(7, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ProbeUnstable(int Buoy)
        {
            return (AlertGet(7, Buoy) != 0);
        }

        /// <summary>
        /// Group 8 is LowBits bits 26–27.
        /// </summary>
        public void TempRange(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(8, Buoy, 1);
            }
            else
            {
                AlertSet(8, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool TempRange(int Buoy)
        {
            return (AlertGet(8, Buoy) != 0);
        }

        /// <summary>
        /// Group 9 is LowBits bits 28–29.
        /// </summary>
        public void WaterInBuoy(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(9, Buoy, 1);
            }
            else
            {
                AlertSet(9, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WaterInBuoy(int Buoy)
        {
            return (AlertGet(9, Buoy) != 0);
        }

        /// <summary>
        /// Group 10 is LowBits bits 30–31. Setting Buoy 1 sets the sign bit of LowBits, which makes
        /// LowBits negative but is still read back correctly.
        /// </summary>
        public void RapidDo(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(10, Buoy, 1);
            }
            else
            {
                AlertSet(10, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool RapidDo(int Buoy)
        {
            return (AlertGet(10, Buoy) != 0);
        }

        /// <summary>
        /// Group 11 is the only field in HighBits, at bits 0–1, just below the OnHand, CO2,
        /// Barometer and Generator bits.
        /// </summary>
        public void Prior24(int Buoy, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                AlertSet(11, Buoy, 1);
            }
            else
            {
                AlertSet(11, Buoy, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Prior24(int Buoy)
        {
            return (AlertGet(11, Buoy) != 0);
        }

        /// <summary>
        /// Reads HighBits bit 4 (bit 36 of AllBits). No setter writes this bit, so it changes only
        /// through Allbits, FillFromArray or the UInt64 constructor.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Barometer()
        {
            return ((Alerts->HighBits >> 4 & 1) != 0);
        }

        /// <summary>
        /// Reads HighBits bit 5. Like Barometer, it has no setter here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Generator()
        {
            return ((Alerts->HighBits >> 5 & 1) != 0);
        }

        /// <summary>
        /// Changes HighBits bit 3 alone: | 8 turns it on, and &amp; -9, which keeps every bit
        /// except bit 3, turns it off.
        /// </summary>
        public unsafe void CO2([MarshalAs(UnmanagedType.U1)] bool value)
        {
            if (value)
            {
                Alerts->HighBits = Alerts->HighBits | 8;
            }
            else
            {
                Alerts->HighBits = Alerts->HighBits & -9;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CO2()
        {
            return ((Alerts->HighBits >> 3 & 1) != 0);
        }

        /// <summary>
        /// Reads HighBits bit 2. It is read-only here and sits just above the Prior24 field.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool OnHand()
        {
            return ((Alerts->HighBits >> 2 & 1) != 0);
        }

        /// <summary>
        /// Reads or replaces the whole 64-bit word without the per-flag masks. On little-endian
        /// hardware its low 32 bits are LowBits.
        /// </summary>
        public unsafe UInt64 Allbits
        {
            get
            {
                return Alerts->AllBits;
            }
            set
            {
                Alerts->AllBits = value;
            }
        }

        /// <summary>
        /// Rewrites one bit inside group Type's field and keeps every other bit. The first term
        /// clears the field from the word, and the second puts back the field's old value with bit
        /// BIT set or cleared, masked to the field width. Example for Type 1, BIT 1, Set 1 with
        /// LowBits 0: the field is 0, 0 | 2 = 2, 2 &amp; 3 = 2, and 2 &lt;&lt; 12 gives 0x2000. Any
        /// nonzero Set counts as on, and a Type outside 0–11 changes nothing.
        /// </summary>
        private unsafe void AlertSet(int Type, int BIT, int Set)
        {
            switch (Type)
            {
                case 0:
                    if (Set != 0)
                    {
                        // -4096 keeps bits 12–31 unchanged, and & 4095 limits the rewritten part
                        // to bits 0–11.
                        Alerts->LowBits = Alerts->LowBits & -4096 | (Alerts->LowBits & 4095 | 1 << BIT) & 4095;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -4096 | Alerts->LowBits & 4095 & ~(1 << BIT) & 4095;
                    }
                    break;

                case 1:
                    if (Set != 0)
                    {
                        // -12289 is every bit except 12 and 13. Later cases repeat this pattern
                        // with the field and its clearing mask moved up two bits each time.
                        Alerts->LowBits = Alerts->LowBits & -12289 | ((Alerts->LowBits >> 12 & 3 | 1 << BIT) & 3) << 12;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -12289 | (Alerts->LowBits >> 12 & 3 & ~(1 << BIT) & 3) << 12;
                    }
                    break;

                case 2:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -49153 | ((Alerts->LowBits >> 14 & 3 | 1 << BIT) & 3) << 14;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -49153 | (Alerts->LowBits >> 14 & 3 & ~(1 << BIT) & 3) << 14;
                    }
                    break;

                case 3:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -196609 | ((Alerts->LowBits >> 16 & 3 | 1 << BIT) & 3) << 16;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -196609 | (Alerts->LowBits >> 16 & 3 & ~(1 << BIT) & 3) << 16;
                    }
                    break;

                case 4:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -786433 | ((Alerts->LowBits >> 18 & 3 | 1 << BIT) & 3) << 18;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -786433 | (Alerts->LowBits >> 18 & 3 & ~(1 << BIT) & 3) << 18;
                    }
                    break;

                case 5:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -3145729 | ((Alerts->LowBits >> 20 & 3 | 1 << BIT) & 3) << 20;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -3145729 | (Alerts->LowBits >> 20 & 3 & ~(1 << BIT) & 3) << 20;
                    }
                    break;

                case 6:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -12582913 | ((Alerts->LowBits >> 22 & 3 | 1 << BIT) & 3) << 22;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -12582913 | (Alerts->LowBits >> 22 & 3 & ~(1 << BIT) & 3) << 22;
                    }
                    break;

                case 7:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -50331649 | ((Alerts->LowBits >> 24 & 3 | 1 << BIT) & 3) << 24;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -50331649 | (Alerts->LowBits >> 24 & 3 & ~(1 << BIT) & 3) << 24;
                    }
                    break;

                case 8:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -201326593 | ((Alerts->LowBits >> 26 & 3 | 1 << BIT) & 3) << 26;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -201326593 | (Alerts->LowBits >> 26 & 3 & ~(1 << BIT) & 3) << 26;
                    }
                    break;

                case 9:
                    if (Set != 0)
                    {
                        Alerts->LowBits = Alerts->LowBits & -805306369 | ((Alerts->LowBits >> 28 & 3 | 1 << BIT) & 3) << 28;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & -805306369 | (Alerts->LowBits >> 28 & 3 & ~(1 << BIT) & 3) << 28;
                    }
                    break;

                case 10:
                    if (Set != 0)
                    {
                        // 1073741823 keeps bits 0–29 and clears only bits 30–31 before the field
                        // is put back.
                        Alerts->LowBits = Alerts->LowBits & 1073741823 | ((Alerts->LowBits >> 30 & 3 | 1 << BIT) & 3) << 30;
                    }
                    else
                    {
                        Alerts->LowBits = Alerts->LowBits & 1073741823 | (Alerts->LowBits >> 30 & 3 & ~(1 << BIT) & 3) << 30;
                    }
                    break;

                case 11:
                    if (Set != 0)
                    {
                        // -4 clears only HighBits bits 0–1, so the OnHand, CO2, Barometer and
                        // Generator bits are kept.
                        Alerts->HighBits = Alerts->HighBits & -4 | (Alerts->HighBits & 3 | 1 << BIT) & 3;
                    }
                    else
                    {
                        Alerts->HighBits = Alerts->HighBits & -4 | Alerts->HighBits & 3 & ~(1 << BIT) & 3;
                    }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Shifts the group's field down, masks it to its width and tests bit BIT. It returns 1 or
        /// 0, not the bit's position value, and Types outside 0–11 return 0.
        /// </summary>
        private unsafe int AlertGet(int Type, int BIT)
        {
            int AlertGet = 0;

            switch (Type)
            {
                case 0:
                    if ((Alerts->LowBits & 4095 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;
                case 1:
                    if ((Alerts->LowBits >> 12 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 2:
                    if ((Alerts->LowBits >> 14 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 3:
                    if ((Alerts->LowBits >> 16 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 4:
                    if ((Alerts->LowBits >> 18 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 5:
                    if ((Alerts->LowBits >> 20 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 6:
                    if ((Alerts->LowBits >> 22 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 7:
                    if ((Alerts->LowBits >> 24 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 8:
                    if ((Alerts->LowBits >> 26 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                case 9:
                    if ((Alerts->LowBits >> 28 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;
                case 10:
                    // When bit 31 is set, >> 30 on a negative Int32 fills the upper bits with
                    // ones, but & 3 trims them so only bits 30–31 are tested.
                    if ((Alerts->LowBits >> 30 & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;
                case 11:
                    if ((Alerts->HighBits & 3 & 1 << BIT) != 0)
                    {
                        AlertGet = 1;
                    }
                    else
                    {
                        AlertGet = 0;
                    }
                    break;

                default:
                    AlertGet = 0;
                    break;

            }
            return AlertGet;
        }



		#region IDisposable Members

		/// <summary>
		/// Both branches free the same block and clear the pointer, so a second Dispose frees nothing.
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
		/// Frees the block through Dispose(true), then tells the runtime that no finalizer run is
		/// needed for this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
