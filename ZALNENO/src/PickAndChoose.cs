/*
 * Keeps a 72-byte settings block in unmanaged memory and exposes its fields through small wrapper
 * objects, each holding a pointer into that block, so reads and writes go straight to the buffer.
 * Bytes come in through FillFromArray and go out through ArrayFromStruct. SetCRC stores a checksum
 * of the first 70 bytes and CrcValid checks it. Single bits of the Rigging field appear as the
 * Write_ flags. Both constructors build the same wrappers, and Dispose or the finalizer frees the
 * block once.
 */
using Microsoft.VisualC;
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public unsafe class PickAndChoose : IDisposable
    {

        /// <summary>
        /// Owned by this instance; every wrapper below points into it, so none may be used after
        /// Dispose sets this to null.
        /// </summary>
        public PickAndChooseSettings* PACS;
        /// <summary>
        /// Set only by FillFromArray. The parameterless constructor leaves it false, so LimitsReady
        /// stays false until bytes are loaded, even if SetCRC has made the checksum match.
        /// </summary>
        public bool IsFilled = false;

        public _Item[] BuoyService = new _Item[2];
        public _Item[] CableTemp = new _Item[2];
        public _Item[] CableProbe = new _Item[2];
        public _Item[] ProbeUnstable = new _Item[2];
        /// <summary>
        /// Upper and lower both come from ProbeMVsetPoint: lower uses entries 0 and 1, upper
        /// entries 2 and 3.
        /// </summary>
        public _Item[] ProbeMVupper = new _Item[2];
        public _Item[] ProbeMVlower = new _Item[2];
        public _Item[] Temp = new _Item[2];
        public _ByteItem[] TestDropAllowance = new _ByteItem[2];
        public _ByteItem[] CalChangeAllowance = new _ByteItem[2];
        public _Limit[] LowDO = new _Limit[2];
        public _Limit[] IntLowDO = new _Limit[2];
        public _Limit[] ReAlarm = new _Limit[2];
        /// <summary>
        /// Period and Dampen have four entries each and the arrays above have two; the constructor
        /// loops fill exactly these counts.
        /// </summary>
        public _TP[] Period = new _TP[4];
        public _DAMPEN[] Dampen = new _DAMPEN[4];

        public _Limit DoTrend;
        public _Limit Prior24Temp;
        public _Limit Prior24DO;

        /// <summary>
        /// Reads and writes one 16-bit value in place through its pointer; the parameterless
        /// constructor leaves that pointer null.
        /// </summary>
        public class _Item
        {
            unsafe ushort* MyPtr;
            unsafe public _Item(ushort* ptr) { MyPtr = ptr; }
            public unsafe _Item() { }
            public unsafe ushort Limit
            {
                get { return (ushort)*MyPtr;}
                set { *MyPtr = (ushort)value; } 
            }
        }

        /// <summary>
        /// Treats its target as two bytes: SetPoint is the first and Reset the second. Each getter
        /// returns 0–255, and each setter keeps only the low 8 bits, so setting 300 stores 44.
        /// </summary>
        public class _Limit
        {
            unsafe LIMIT* MyPtr;
            public unsafe _Limit(LIMIT* ptr) { MyPtr = ptr; }
            public unsafe _Limit() { }
            public unsafe uint SetPoint
            {
                get { return *(byte *)MyPtr; }
                set { *(sbyte*)MyPtr = (sbyte)value; }
            }
            public unsafe uint Reset {
                get { return *((byte*)MyPtr+1); }
                set { *((sbyte*)MyPtr+1) = (sbyte)value; }
            }
        }

        /// <summary>
        /// Splits a 16-bit word: bits 0–14 are Time and bit 15 is Enabled, and each setter rewrites
        /// the word while keeping the other part.
        /// </summary>
        public class _TP
        {
            unsafe TP* TmPr;
            public unsafe _TP(TP* ptr) { TmPr = ptr; }
            public unsafe _TP() { }
            public unsafe int Time
            {
                get { return (ushort)(*(ushort*)TmPr & 0x7FFF);}
                // Values above 32767 lose bit 15: setting 40000 stores 7232, and the Enabled bit
                // stays as it was.
                set { *(short*)TmPr = (short)((*(ushort*)TmPr & 0x8000) | ((ushort)value & 0x7FFF));}
            }

            public unsafe bool Enabled {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return ((*(ushort*)TmPr >> 15) & 1) != 0; }
                [param: MarshalAs(UnmanagedType.U1)]
                set { *(short*)TmPr = (short)((*(ushort*)TmPr & 0x7FFF) | (((ushort)(value ? 1 : 0) & 1) << 15)); }
            }
        }

        /// <summary>
        /// Splits one byte: bits 0–6 are MaxRise and bit 7 is Enabled.
        /// </summary>
        public class _DAMPEN
        {
            unsafe DAMPEN* DaPr;
            public unsafe _DAMPEN(DAMPEN* ptr) { DaPr= ptr; }
            public unsafe _DAMPEN() { }
            public unsafe int MaxRise
            {
                get { return (byte)(*(byte*)DaPr & 0x7F); }
                // Only the low 7 bits are kept, so setting 200 stores 72; bit 7 is carried over
                // unchanged.
                set { *(sbyte*)DaPr = (sbyte)(*(byte*)DaPr & 0x80 | ((byte)value & 0x7F)); }

            }

            public unsafe bool Enabled {
                [return: MarshalAs(UnmanagedType.U1)]
                get { 
                    return (((*(byte*)DaPr) >>7) & 1) != 0; 
                }
                [param: MarshalAs(UnmanagedType.U1)]
                set { 
                    bool T = true;
                    *(sbyte*)DaPr = (sbyte)((*(byte*)DaPr & 0x7F) | (((value && T ? 1 : 0) & 1) << 7)); }
            }
        }

        /// <summary>
        /// Reads and writes a single byte in place through its pointer.
        /// </summary>
        public class _ByteItem
        {
            unsafe byte* MyPtr;
            unsafe public _ByteItem(byte* ptr) { MyPtr = ptr; }
            public unsafe _ByteItem() { }
            public unsafe byte Limit
            {
                get { return (byte)*MyPtr; }
                set { *MyPtr = (byte)value; }
            }
        }

        /// <summary>
        /// The wrappers store only addresses, not values, so they can be built before FillFromArray
        /// copies the bytes in and still see the loaded data.
        /// </summary>
        public unsafe PickAndChoose(Byte[] ByteArray, int offset)
        {
            PACS = (PickAndChooseSettings*)Marshal.AllocHGlobal(SizeOf()).ToPointer();

            for (int i = 0; i < 2; i++)
            {
                BuoyService[i] = new _Item(&PACS->BuoyServiceTempsetPointProbeTempSetpoints[i]);
                CableTemp[i] = new _Item(&PACS->CableTempsetPoint[i]);
                CableProbe[i] = new _Item(&PACS->CableProbesetPoint[i]);
                ProbeUnstable[i] = new _Item(&PACS->ProbeUnstablesetPoint[i]);
                ProbeMVlower[i] = new _Item(&PACS->ProbeMVsetPoint[i]);
                ProbeMVupper[i] = new _Item(&PACS->ProbeMVsetPoint[2 + i]);
                Temp[i] = new _Item(&PACS->TempsetPoint[i]);
                // TestDrop and CalSlopeChange are addressed as their first element plus i, giving
                // two consecutive bytes. The LIMIT arrays below step by whole LIMIT elements the
                // same way.
                TestDropAllowance[i] = new _ByteItem(&PACS->TestDrop[0] + i);
                CalChangeAllowance[i] = new _ByteItem(&PACS->CalSlopeChange[0] + i);
                LowDO[i] = new _Limit(&PACS->LowDOsetPoint[0] + i);
                IntLowDO[i] = new _Limit(&PACS->IntLowDOsetPoint[0] + i);
                ReAlarm[i] = new _Limit(&PACS->ReAlarmSetpoint[0] + i);
            }
            for (int i = 0; i < 4; i++)
            {
                Dampen[i] = new _DAMPEN(&PACS->TempDampenRiseRate[0] + i);
                Period[i] = new _TP(&PACS->LowDOTestPeriod[0] + i);
            }
            // DoTrend, Prior24Temp and Prior24Do are single LIMIT fields rather than arrays, so
            // each gets one _Limit.
            DoTrend = new _Limit(&PACS->DoTrend);
            Prior24Temp = new _Limit(&PACS->Prior24Temp);
            Prior24DO = new _Limit(&PACS->Prior24Do);

            // Created in both constructors, so it is never null on a constructed instance.
            ThreadLock = new Object();
            FillFromArray(ByteArray, offset);
        }
        public unsafe PickAndChoose()
        {
            PACS = (PickAndChooseSettings*)Marshal.AllocHGlobal(SizeOf()).ToPointer();
            // Module1.memset is called with 0 over all SizeOf() bytes before the wrappers are
            // built, since AllocHGlobal returns uncleared memory.
            Module1.memset(PACS, 0, (uint)SizeOf());

            for (int i = 0; i < 2; i++)
            {
                BuoyService[i] = new _Item(&PACS->BuoyServiceTempsetPointProbeTempSetpoints[i]);
                CableTemp[i] = new _Item(&PACS->CableTempsetPoint[i]);
                CableProbe[i] = new _Item(&PACS->CableProbesetPoint[i]);
                ProbeUnstable[i] = new _Item(&PACS->ProbeUnstablesetPoint[i]);
                ProbeMVlower[i] = new _Item(&PACS->ProbeMVsetPoint[i]);
                ProbeMVupper[i] = new _Item(&PACS->ProbeMVsetPoint[2 + i]);
                Temp[i] = new _Item(&PACS->TempsetPoint[i]);
                TestDropAllowance[i] = new _ByteItem(&PACS->TestDrop[0] + i);
                CalChangeAllowance[i] = new _ByteItem(&PACS->CalSlopeChange[0] + i);
                LowDO[i] = new _Limit(&PACS->LowDOsetPoint[0] + i);
                IntLowDO[i] = new _Limit(&PACS->IntLowDOsetPoint[0] + i);
                ReAlarm[i] = new _Limit(&PACS->ReAlarmSetpoint[0] + i);

            }
            for (int i = 0; i < 4; i++)
            {
                Dampen[i] = new _DAMPEN(&PACS->TempDampenRiseRate[0] + i);
                Period[i] = new _TP(&PACS->LowDOTestPeriod[0] + i);
            }
            DoTrend = new _Limit(&PACS->DoTrend);
            Prior24Temp = new _Limit(&PACS->Prior24Temp);
            Prior24DO = new _Limit(&PACS->Prior24Do);

            ThreadLock = new Object();
        }

        /// <summary>
        /// Nulling the pointer after freeing means a later call from the finalizer or a second
        /// Dispose does nothing.
        /// </summary>
        void UnmanagedDispose()
        {
            if (PACS != null)
            {
                Marshal.FreeHGlobal(new IntPtr(PACS));
                PACS = null;
            }
        }
        ~PickAndChoose()
        {
            UnmanagedDispose();
        }

        public static int SizeOf()
        {
            return 72;
        }
        public unsafe void FillFromArray(Byte[] ByteArray, Int32 offset)
        {

            // The block must end exactly at the array's end: with offset 4 the array must be 76
            // bytes long, and longer or shorter arrays throw.
            if (ByteArray.Length != offset+SizeOf())
                throw new Exception("Length must be " + SizeOf());

            IntPtr ptr = new IntPtr(PACS);
            Marshal.Copy(ByteArray, offset, ptr, SizeOf());
            IsFilled = true;
        }
        /// <summary>
        /// Returns a copy, so changing the returned array does not change the block. Call SetCRC
        /// first if the copy should pass CrcValid after edits.
        /// </summary>
        public unsafe Byte[] ArrayFromStruct()
        {

            Byte[] output = new byte[SizeOf()];

            IntPtr ptr = new IntPtr(PACS);
            Marshal.Copy(ptr, output, 0, SizeOf());
            return (output);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CrcValid()
        {
            // The checksum covers bytes 0–69 of the 72-byte block and is compared with the stored
            // crc field. SetCRC uses the same UTLS.ComputeChecksum call over the same range, so a
            // block just stamped by SetCRC passes here.
            if(UTLS.ComputeChecksum( (sbyte*)PACS, 70) == PACS->crc)
                return true;
            else
                return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LimitsReady()
        {
     
            // Ready means both that FillFromArray has run and that the checksum matches.
            if (CrcValid() && IsFilled)
                return true;
            else
                return false;

        }
        /// <summary>
        /// None of the wrappers or Write_ setters update crc, so this must run after the last edit
        /// for CrcValid to hold.
        /// </summary>
        public unsafe void SetCRC()
        {
            PACS->crc = UTLS.ComputeChecksum((sbyte*)PACS, 70);
        }

        public object ThreadLock;

        #region properties

        /// <summary>
        /// Each Write_ property maps one bit of Rigging, from bit 0 here rising by one per property
        /// to bit 21 in Write_ReAlarm. Its getter tests that bit, and its setter sets or clears
        /// only that bit, leaving the others as they were.
        /// </summary>
        public unsafe bool Write_Buoy_service_limit
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = ((PACS->Rigging) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 1; else PACS->Rigging &= ~1; }
        }
        public unsafe bool Write_Cable_temp_limit
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 1) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 2; else PACS->Rigging &= ~2; }
        }
        public unsafe bool Write_Cable_probe_limit
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 2) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 4; else PACS->Rigging &= ~4; }
        }
        public unsafe bool Write_probe_unstable_limit
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 3) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 8; else PACS->Rigging &= ~8; }
        }
        public unsafe bool Write_probe_MV_lower
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 4) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x10; else PACS->Rigging &= ~0x10; }
        }
        public unsafe bool Write_probe_MV_upper
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 5) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x20; else PACS->Rigging &= ~0x20; }
        }
        public unsafe bool Write_Temp_limit
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 6) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x40; else PACS->Rigging &= ~0x40; }
        }
        public unsafe bool Write_TestDropAllowance
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 7) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x80; else PACS->Rigging &= ~0x80; }
        }
        public unsafe bool Write_CalChangeAllowance
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 8) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x100; else PACS->Rigging &= ~0x100; }
        }
        public unsafe bool Write_Period
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 9) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x200; else PACS->Rigging &= ~0x200; }
        }
        public unsafe bool Write_Dampen
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging)  >> 0xA) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x400; else PACS->Rigging &= ~0x400; }
        }
        public unsafe bool Write_LowDO
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0xB) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x800; else PACS->Rigging &= ~0x800; }
        }
        public unsafe bool Write_LowDOReset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0xC) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x1000; else PACS->Rigging &= ~0x1000; }
        }
        public unsafe bool Write_IntLowDO
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0xD) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x2000; else PACS->Rigging &= ~0x2000; }
        }
        public unsafe bool Write_IntLowDOReset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0xE) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x4000; else PACS->Rigging &= ~0x4000; }
        }
        public unsafe bool Write_Space
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0xF) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x8000; else PACS->Rigging &= ~0x8000; }
        }
        /// <summary>
        /// Bit 16 here: with Rigging 0x10001, Write_DoTrend and Write_Buoy_service_limit read true
        /// and every other flag reads false.
        /// </summary>
        public unsafe bool Write_DoTrend
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x10) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x10000; else PACS->Rigging &= ~0x10000; }
        }
        public unsafe bool Write_DoTrendReset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x11) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x20000; else PACS->Rigging &= ~0x20000; }
        }
        public unsafe bool Write_Prior24Temp
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x12) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x40000; else PACS->Rigging &= ~0x40000; }
        }
        public unsafe bool Write_Prior24DO
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x13) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x80000; else PACS->Rigging &= ~0x80000; }
        }
        /// <summary>
        /// Bit 20 (0x100000); only Write_ReAlarm at bit 21 lies above it.
        /// </summary>
        public unsafe bool Write_Prior24Reset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x14) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x100000; else PACS->Rigging &= ~0x100000; }
        }
        public unsafe bool Write_ReAlarm
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { bool T = (((PACS->Rigging) >> 0x15) & 1) != 0 ? true : false; return T; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value) PACS->Rigging |= 0x200000; else PACS->Rigging &= ~0x200000; }
        }

        
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The disposing and finalizer paths both end in UnmanagedDispose; the disposing argument
        /// does not change what is freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            UnmanagedDispose();
        }
 
        public void Dispose()
        {
            Dispose(true);
            // Once the block is freed here, the finalizer has nothing left to release, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
     }
}
