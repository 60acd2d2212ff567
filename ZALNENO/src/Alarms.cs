/*
 * Keeps a set of alarm flags in an 8-byte block of unmanaged memory and reads or writes them one
 * bit at a time. Each constructor allocates the block, and Dispose frees it. Bytes move in and out
 * through FillFromArray and ArrayFromStruct, or all at once through Allbits. Each public accessor
 * pair passes a fixed type number and an index to AlarmSet or AlarmGet. Their switch maps the type
 * to a bit field in one of two 32-bit words, then to the bit at that index. A few status flags in
 * the second word are tested directly against a mask and have no setter.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    unsafe public class ALARMS : IDisposable
    {
        /// <summary>
        /// Pointer to an unmanaged block of SizeOf() bytes that this instance owns; every accessor
        /// reads it as two uint words, and it is null after ReleaseNative.
        /// </summary>
        private _Alarms* Alarms;

        #region Overides

        /// <summary>
        /// Allocates the block, then copies 8 bytes from ByteArray starting at offset;
        /// FillFromArray throws unless the array ends exactly at offset + 8.
        /// </summary>
        public ALARMS(byte[] ByteArray, int offset)
        {
            Alarms = (_Alarms*)Marshal.AllocHGlobal(SizeOf());
            FillFromArray(ByteArray, offset);
        }

        /// <summary>
        /// Writes all 64 bits at once, so a Fill of 0 starts with every alarm clear.
        /// </summary>
        public ALARMS(ulong Fill)
        {
            Alarms = (_Alarms*)Marshal.AllocHGlobal(SizeOf());
            *(ulong*)Alarms = Fill;
        }

        /// <summary>
        /// AllocHGlobal does not clear memory, so flag values are undefined until Allbits or
        /// FillFromArray writes them.
        /// </summary>
        public ALARMS()
        {
            Alarms = (_Alarms*)Marshal.AllocHGlobal(SizeOf());
        }

        private void Destruct()
        {
            ReleaseNative();
        }
        private void ReleaseNative()
        {
            // FreeHGlobal ignores a zero pointer, so once the pointer is nulled, a second release
            // frees nothing.
            Marshal.FreeHGlobal((IntPtr)Alarms);
            Alarms = null;
        }

        /// <summary>
        /// Size of the block in bytes: two 32-bit words, which AlarmSet and AlarmGet index as
        /// bits[0] and bits[1].
        /// </summary>
        public static int SizeOf()
        {
            return 8;
        }

        #endregion

        public void FillFromArray(byte[] ByteArray, int offset)
        {

            // The array must end exactly after the 8 bytes: a 10-byte array passes only with
            // offset 2, and any other length throws even when 8 bytes would fit.
            if (ByteArray.Length != offset + SizeOf())
            {
                throw new Exception("Length must be " + SizeOf());
            }
            else
            {
                IntPtr p = new IntPtr(Alarms);
                Marshal.Copy(ByteArray, offset, p, SizeOf());
            }
        }

        public byte[] ArrayFromStruct()
        {
            // Returns a fresh 8-byte copy that later flag changes do not alter; passing it back to
            // FillFromArray with offset 0 restores the same state.
            byte[] a = new byte[SizeOf()];
            
            IntPtr p = new IntPtr(Alarms);
            Marshal.Copy(p, a, 0, SizeOf());
   

            return a;

        }

        /// <summary>
        /// Reads or writes the whole block as one value; its first four bytes are the word AlarmSet
        /// calls bits[0].
        /// </summary>
        public ulong Allbits
        {
            get { return *(ulong*)Alarms; }
            set { *(ulong*)Alarms = value; }
        }

        #region Bit Accessors

        /// <summary>
        /// Type 0 maps to bits 0 to 11 of bits[0], one bit for each aerator index 0 to 11.
        /// </summary>
        public void AeratorLow(int Aerator, bool value)
        {
            if (value == true) AlarmSet(0, Aerator, 1);
            else AlarmSet(0, Aerator, 0);
        }
        public bool AeratorLow(int Aerator)
        {
            return (AlarmGet(0, Aerator) != 0);
        }

        /// <summary>
        /// Type 1 maps to bits 12 to 23 of bits[0]; aerator 3 lands on mask 0x8000.
        /// </summary>
        public void AeratorHigh(int Aerator, bool value)
        {
            if (value == true) AlarmSet(1, Aerator, 1);
            else AlarmSet(1, Aerator, 0);
        }
        public bool AeratorHigh(int Aerator)
        {
            return (AlarmGet(1, Aerator) != 0);

        }

        /// <summary>
        /// Type 6 uses bits 0 to 11 of bits[1], the same layout as AeratorLow but in the second
        /// word.
        /// </summary>
        public void AmpSensor(int Aerator, bool value)
        {
            if (value == true) AlarmSet(6, Aerator, 1);
            else AlarmSet(6, Aerator, 0);
        }
        public bool AmpSensor(int Aerator)
        {
            return (AlarmGet(6, Aerator) != 0);
        }

        /// <summary>
        /// Type 2 is a two-bit field at bits 24 and 25 of bits[0]; buoy indexes 0 and 1 each have a
        /// bit, and an index from 2 to 31 is masked away.
        /// </summary>
        public void TestLow(int buoy, bool value)
        {
            if (value == true) AlarmSet(2, buoy, 1);
            else AlarmSet(2, buoy, 0);
        }
        public bool TestLow(int buoy)
        {
            return (AlarmGet(2, buoy) != 0);
        }

        /// <summary>
        /// Type 3: bits 26 and 27 of bits[0].
        /// </summary>
        public void TestHigh(int buoy, bool value)
        {
            if (value == true) AlarmSet(3, buoy, 1);
            else AlarmSet(3, buoy, 0);
        }
        public bool TestHigh(int buoy)
        {
            return (AlarmGet(3, buoy) != 0);
        }

        /// <summary>
        /// Type 4: bits 28 and 29 of bits[0].
        /// </summary>
        public void CalLow(int buoy, bool value)
        {
            if (value == true) AlarmSet(4, buoy, 1);
            else AlarmSet(4, buoy, 0);
        }
        public bool CalLow(int buoy)
        {
            return (AlarmGet(4, buoy) != 0);
        }

        /// <summary>
        /// Type 5: bits 30 and 31, the top two bits of bits[0].
        /// </summary>
        public void CalHigh(int buoy, bool value)
        {
            if (value == true) AlarmSet(5, buoy, 1);
            else AlarmSet(5, buoy, 0);
        }
        public bool CalHigh(int buoy)
        {
            return (AlarmGet(5, buoy) != 0);
        }

        /// <summary>
        /// Type 7: bits 12 and 13 of bits[1], just above the AmpSensor field.
        /// </summary>
        public void LowDo(int buoy, bool value)
        {
            if (value == true) AlarmSet(7, buoy, 1);
            else AlarmSet(7, buoy, 0);
        }
        public bool LowDo(int buoy)
        {
            return (AlarmGet(7, buoy) != 0);
        }

        /// <summary>
        /// Type 8: bits 14 and 15 of bits[1].
        /// </summary>
        public void ProbeRange(int buoy, bool value)
        {
            if (value == true) AlarmSet(8, buoy, 1);
            else AlarmSet(8, buoy, 0);
        }
        public bool ProbeRange(int buoy)
        {
            return (AlarmGet(8, buoy) != 0);
        }

        /// <summary>
        /// Tests bit 16 of bits[1] directly; this flag and the next three change only with the
        /// whole block, through a constructor, Allbits or FillFromArray.
        /// </summary>
        public bool PowerIsOff()
        {
            return ((((uint*)Alarms)[1] & 0x10000) != 0);
        }
        /// <summary>
        /// Bit 17 of bits[1].
        /// </summary>
        public bool Battery()
        {
            return ((((uint*)Alarms)[1] & 0x20000) != 0);
        }
        /// <summary>
        /// Bit 18 of bits[1]; no accessor reads bit 19.
        /// </summary>
        public bool Clock()
        {
            return ((((uint*)Alarms)[1] & 0x40000) != 0);
        }
        /// <summary>
        /// Bit 24 of bits[1], above both sanity fields; no accessor reads bits 25 to 31.
        /// </summary>
        public bool UnlinkedRemote()
        {
            return ((((uint*)Alarms)[1] & 0x1000000) != 0);
        }

        /// <summary>
        /// Type 9: bits 20 and 21 of bits[1].
        /// </summary>
        public void ProbeTestSanity(int buoy, bool value)
        {
            if (value == true) AlarmSet(9, buoy, 1);
            else AlarmSet(9, buoy, 0);
        }
        public bool ProbeTestSanity(int buoy)
        {
            return (AlarmGet(9, buoy) != 0);
        }

        /// <summary>
        /// Type 10: bits 22 and 23 of bits[1].
        /// </summary>
        public void ProbeCalSanity(int buoy, bool value)
        {
            if (value == true) AlarmSet(10, buoy, 1);
            else AlarmSet(10, buoy, 0);
        }
        public bool ProbeCalSanity(int buoy)
        {
            return (AlarmGet(10, buoy) != 0);
        }




        /// <summary>
        /// Each case does five steps. It keeps every bit outside its field with the inverted mask,
        /// moves the field down to bit 0, and sets or clears bit BIT there. It then trims the field
        /// to its width and shifts it back. Because of the trim, an index beyond the width changes
        /// nothing, and a type with no case leaves the block unchanged.
        /// </summary>
        private void AlarmSet(int Type, int BIT, int Set)
        {
            uint* bits = (uint*)Alarms;

            switch (Type)
            {
                case 0:
                    if (Set != 0)
                    {
                        // Example: with bits[0] = 0x005 and BIT 3, the field becomes 0x005 | 0x008
                        // = 0x00D, and bits 12 to 31 are kept as they were.
                        bits[0] = (bits[0] & 0xFFFFF000) | ( ( (bits[0] & 0xFFF) | (1u << BIT) ) & 0xFFF);
                        
                    }
                    else
                    {
                        // Clearing ANDs with the complement; the 0xFFF trim then cuts off the
                        // complement's high bits before they are merged back.
                        bits[0] = (bits[0] & 0xFFFFF000) | ( ( (bits[0] & 0xFFF) & ~(1u << BIT) ) & 0xFFF);
                    }
                    break;

                case 1:
                    if (Set != 0)
                    {
                        // Example: field 0x000 with BIT 3 gives 0x008, which is stored back as
                        // 0x8000; the 0xFF000FFF mask keeps bits 0 to 11 and 24 to 31.
                        bits[0] = (bits[0] & 0xFF000FFF) | ( ( ( ( (bits[0] & 0xFFF000) >> 12) | (1u << BIT) ) & 0xFFF) << 12 );

                    }
                    else
                    {
                        bits[0] = (bits[0] & 0xFF000FFF) | ( ( ( ( (bits[0] & 0xFFF000) >> 12) & ~(1u << BIT)) & 0xFFF) << 12);
                    }
                    break;

                case 6:
                    if (Set != 0)
                    {
                        bits[1] = (bits[1] & 0xFFFFF000) | ( ( (bits[1] & 0xFFF) | (1u << BIT) ) & 0xFFF);
                    }
                    else
                    {
                        bits[1] = (bits[1] & 0xFFFFF000) | ( ( (bits[1] & 0xFFF) & ~(1u << BIT) ) & 0xFFF);
                    }
                    break;

                case 2:
                    if (Set != 0)
                    {
                        // Example: BIT 1 gives field 0x2, stored as 0x2000000; BIT 2 gives 0x4,
                        // which the 0x3 trim drops, so bits[0] stays as it was.
                        bits[0] = (bits[0] & 0xFCFFFFFF) | ( ( ( ( (bits[0] & 0x3000000) >> 24) | (1u << BIT) ) & 0x3) << 24);
                    }
                    else
                    {
                        bits[0] = (bits[0] & 0xFCFFFFFF) | ( ( ( ( (bits[0] & 0x3000000) >> 24) & ~(1u << BIT) ) & 0x3) << 24);
                    }
                    break;

                case 3:
                    if (Set != 0)
                    {
                        bits[0] = (bits[0] & 0xF3FFFFFF) | ( ( ( ( (bits[0] & 0xC000000) >> 26) | (1u << BIT) ) & 0x3) << 26);
                    }
                    else
                    {
                        bits[0] = (bits[0] & 0xF3FFFFFF) | ( ( ( ( (bits[0] & 0xC000000) >> 26) & ~(1u << BIT) ) & 0x3) << 26);
                    }
                    break;

                case 4:
                    if (Set != 0)
                    {
                        bits[0] = (bits[0] & 0xCFFFFFFF) | ( ( ( ( (bits[0] & 0x30000000) >> 28) | (1u << BIT) ) & 0x3) << 28);
                    }
                    else
                    {
                        bits[0] = (bits[0] & 0xCFFFFFFF) | ( ( ( ( (bits[0] & 0x30000000) >> 28) & ~(1u << BIT) ) & 0x3) << 28);
                    }
                    break;

                case 5:
                    if (Set != 0)
                    {
                        bits[0] = (bits[0] & 0x3FFFFFFF) | ( ( ( ( (bits[0] & 0xC0000000) >> 30) | (1u << BIT) ) & 0x3) << 30);
                    }
                    else
                    {
                        bits[0] = (bits[0] & 0x3FFFFFFF) | ( ( ( ( (bits[0] & 0xC0000000) >> 30) & ~(1u << BIT) ) & 0x3) << 30);
                    }
                    break;

                // Low Do
                case 7:
                    if (Set != 0)
                    {
                        // Same pattern on bits[1]; the 0xFFFFCFFF mask leaves the AmpSensor bits
                        // and the status flags untouched.
                        bits[1] = (bits[1] & 0xFFFFCFFF) | ( ( ( ( (bits[1] & 0x3000) >> 12) | (1u << BIT) ) & 0x3) << 12);
                    }
                    else
                    {
                        bits[1] = (bits[1] & 0xFFFFCFFF) | ( ( ( ( (bits[1] & 0x3000) >> 12) & ~(1u << BIT) ) & 0x3) << 12);
                    }
                    break;

                // Probe Range
                case 8:
                    if (Set != 0)
                    {
                        bits[1] = (bits[1] & 0xFFFF3FFF) | ( ( ( ( (bits[1] & 0xC000) >> 14) | (1u << BIT) ) & 0x3) << 14);
                    }
                    else
                    {
                        bits[1] = (bits[1] & 0xFFFF3FFF) | ( ( ( ( (bits[1] & 0xC000) >> 14) & ~(1u << BIT) ) & 0x3) << 14);
                    }
                    break;

                // Probe Test Sanity
                case 9:
                    if (Set != 0)
                    {
                        bits[1] = (bits[1] & 0xFFCFFFFF) | ( ( ( ( (bits[1] & 0x300000) >> 20) | (1u << BIT) ) & 0x3) << 20);
                    }
                    else
                    {
                        bits[1] = (bits[1] & 0xFFCFFFFF) | ( ( ( ( (bits[1] & 0x300000) >> 20) & ~(1u << BIT) ) & 0x3) << 20);
                    }
                    break;

                // Probe Cal Sanity
                case 10:
                    if (Set != 0)
                    {
                        bits[1] = (bits[1] & 0xFF3FFFFF) | ( ( ( ( (bits[1] & 0xC00000) >> 22) | (1u << BIT) ) & 0x3) << 22);
                    }
                    else
                    {
                        bits[1] = (bits[1] & 0xFF3FFFFF) | ( ( ( ( (bits[1] & 0xC00000) >> 22) & ~(1u << BIT) ) & 0x3) << 22);
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same layout as AlarmSet: it masks the field, shifts it to bit 0 and tests bit
        /// BIT, returning 1 or 0; an unknown type or an index past the field width reads as 0.
        /// </summary>
        private int AlarmGet(int Type, int BIT)
        {
            uint* bits = (uint*)Alarms;

            switch (Type)
            {
                case 0:
                    return (((bits[0] & 0xFFF) & (1u << BIT)) != 0 ? 1 : 0); 

                case 1:
                    return ((( (bits[0] & 0xFFF000) >> 12) & (1u << BIT)) != 0 ? 1 : 0);

                case 6:
                    return ((( bits[1] & 0xFFF) & (1u << BIT)) != 0 ? 1 : 0);

                    // Test alarms
                case 2:
                    // The shift happens before the AND because >> binds tighter than &; for
                    // example, bits[0] = 0x2000000 with BIT 1 gives 0x2 & 0x2, so the result is 1.
                    return (( ( bits[0] & 0x3000000) >> 24 & (1u << BIT)) != 0 ? 1 : 0);

                case 3:
                    return (( ( bits[0] & 0xC000000) >> 26 & (1u << BIT)) != 0 ? 1 : 0);

                case 4:
                    return (( ( bits[0] & 0x30000000) >> 28 & (1u << BIT)) != 0 ? 1 : 0);

                case 5:
                    return (( ( bits[0] & 0xC0000000) >> 30 & (1u << BIT)) != 0 ? 1 : 0);

                case 7:
                    return (( ( bits[1] & 0x3000) >> 12 & (1u << BIT)) != 0 ? 1 : 0);

                case 8:
                    return (( ( bits[1] & 0xC000) >> 14 & (1u << BIT)) != 0 ? 1 : 0);

                case 9:
                    return (( ( bits[1] & 0x300000) >> 20 & (1u << BIT)) != 0 ? 1 : 0);

                case 10:
                    return (( ( bits[1] & 0xC00000) >> 22 & (1u << BIT)) != 0 ? 1 : 0);

                default:
                    return 0;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Both branches end in ReleaseNative, so the block is freed whatever the value of
        /// disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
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
            // Tells the runtime not to finalize this object, since the native block has just been
            // released.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
