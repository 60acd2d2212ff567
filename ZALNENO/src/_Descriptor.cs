// File: _Descriptor.cs
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    /// <summary>
    /// Describes each bit of a 192-bit status layout by one native int, and maps each Names value
    /// to the bit range it occupies. The constructor fills everything once; afterwards the per-bit
    /// lookups only read the descriptors, while Loc, LocLength and OffsetOfBit translate between
    /// names and bit numbers. The buffers are native, so the object must be disposed to free them,
    /// and no lookup may run after that.
    /// </summary>
    public class _Descriptor : IDisposable
    {
        // native pointer and arrays
        unsafe private _BitPtr* Ptr;
        /// <summary>
        /// Next free bit number. Each MyStruct call starts its block here and then adds its Length,
        /// so the order of calls in the constructor alone fixes every name's bit range; once the
        /// constructor finishes it is 192.
        /// </summary>
        private int BitPosition;
        /// <summary>
        /// Start bit of each registered name, indexed by (int)Name and written by MyStruct; read by
        /// Loc and by OffsetOfBit.
        /// </summary>
        unsafe private int* Index;
        /// <summary>
        /// Block length of each registered name, indexed the same way as Index; read by LocLength.
        /// </summary>
        unsafe private int* LengthIndex;

        /// <summary>
        /// Disposing path of Dispose(bool); it frees the same buffers as the other path.
        /// </summary>
        private void Destruct()
        {
            ReleaseNative();
        }

        /// <summary>
        /// Frees the three buffers allocated in the constructor. Every lookup reads through these
        /// pointers, so none may be called once this has run.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            Module1.delete((void*)Ptr);
            Module1.delete((void*)Index);
            Module1.delete((void*)LengthIndex);
            // Nulling the fields means a second release passes null rather than the already freed
            // addresses.
            Ptr = null;
            Index = null;
            LengthIndex = null;
        }

        /// <summary>
        /// Allocates the buffers, then lays out the entries so that the sections start at bits 0,
        /// 64, 128 and 160. Reordering, inserting or resizing a call shifts every later entry's
        /// bits; the disabled padding entries keep each section on its start bit.
        /// </summary>
        public unsafe _Descriptor(int qty)
        {
            // allocate native buffers
            // 1024 bytes hold 256 int descriptors. The layout uses 192 bits, so a new field of
            // more than 64 bits would write past the buffer.
            Ptr = (_BitPtr*)Module1.@new(1024u);
            // Index and LengthIndex are 256 ints each, keyed by Names value, which matches the
            // 8-bit name field packed into each descriptor that can hold 0-255.
            Index = (int*)Module1.@new(1024u);
            LengthIndex = (int*)Module1.@new(1024u);

            // Starting at zero puts the first block, AeratorLow, on bits 0-11.
            BitPosition = 0;

            // ALARM section
            MyStruct(
                Name: Names.AeratorLow,
                Problem: PGroup.ProblemType.General,
                Length: 12,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            // AeratorHigh takes bits 12-23, directly after AeratorLow.
            MyStruct(
                Name: Names.AeratorHigh,
                Problem: PGroup.ProblemType.General,
                Length: 12,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            // TestLow, TestHigh, CalLow and CalHigh are two bits each, covering 24-31; AmpSensor
            // then takes 32-43.
            MyStruct(
                Name: Names.TestLow,
                Problem: PGroup.ProblemType.General,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.TestHigh,
                Problem: PGroup.ProblemType.General,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.CalLow,
                Problem: PGroup.ProblemType.General,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.CalHigh,
                Problem: PGroup.ProblemType.General,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.AmpSensor,
                Problem: PGroup.ProblemType.General,
                Length: 12,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.Low_do,
                Problem: PGroup.ProblemType.LowDo,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.ProbeRange,
                Problem: PGroup.ProblemType.ProbeRange,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            // Cumulative sum of the lengths above is 48, so this single bit is bit 48.
            MyStruct(
                Name: Names.Power_is_off,
                Problem: PGroup.ProblemType.PowerOff,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.Battery,
                Problem: PGroup.ProblemType.Battery,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.Clock,
                Problem: PGroup.ProblemType.Clock,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.future1,
                Problem: PGroup.ProblemType.AlertUnk,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            // ProbeTestSanity is 52-53 and ProbeCalSanity 54-55, after the four single bits 48-51;
            // UnlinkedRemote is then bit 56.
            MyStruct(
                Name: Names.ProbeTestSanity,
                Problem: PGroup.ProblemType.ProbeRange,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.ProbeCalSanity,
                Problem: PGroup.ProblemType.ProbeRange,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            MyStruct(
                Name: Names.UnlinkedRemote,
                Problem: PGroup.ProblemType.General,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm
            );
            // future2 is disabled and fills 57-63, so the alarm section ends at bit 63 and the
            // alert section starts at bit 64.
            MyStruct(
                Name: Names.future2,
                Problem: PGroup.ProblemType.AlertUnk,
                Length: 7,
                Enabled: false,
                Alarm: ItemType.Alarm
            );

            // ALERT section
            MyStruct(
                Name: Names.AeratorMid,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 12,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            // AeratorMid took 64-75, so TestMid is 76-77, and the two-bit alert entries continue
            // in pairs up to Prior24 at 96-97.
            MyStruct(
                Name: Names.TestMid,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.CalMid,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.IntLowDo,
                Problem: PGroup.ProblemType.IntLowDo,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.BuoyService,
                Problem: PGroup.ProblemType.Service,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.CableTemp,
                Problem: PGroup.ProblemType.CableError,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.CableProbe,
                Problem: PGroup.ProblemType.CableError,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.ProbeUnstable,
                Problem: PGroup.ProblemType.CableError,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.TempRange,
                Problem: PGroup.ProblemType.CableError,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.WaterInBuoy,
                Problem: PGroup.ProblemType.CableError,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.RapidDo,
                Problem: PGroup.ProblemType.RapidDo,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.Prior24,
                Problem: PGroup.ProblemType.Prior24,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            // RunningNoCmd, Co2, Barometer and Generator are the single bits 98-101.
            MyStruct(
                Name: Names.RunningNoCmd,
                Problem: PGroup.ProblemType.RunningNoCmd,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.Co2,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.Barometer,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            // Generator is bit 101, so the 26-bit Space4 after it fills 102-127 and the Norvizo
            // entries begin at bit 128. Space4 is disabled and tagged ItemType.None, so AlertLevel
            // returns None for its bits.
            MyStruct(
                Name: Names.Generator,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );

            // Spacer
            MyStruct(
                Name: Names.Space4,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 26,
                Enabled: false,
                Alarm: ItemType.None
            );

            // Norvizo entries
            MyStruct(
                Name: Names.E1,
                Problem: PGroup.ProblemType.ProbeRange,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Norvizo
            );
            // E1 is bit 128; E1 through FirmWareGlitch are thirteen single bits, 128-140, each
            // with its own name.
            MyStruct(
                Name: Names.E2,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.E3,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.E4,
                Problem: PGroup.ProblemType.Clock,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.UOV,
                Problem: PGroup.ProblemType.ConfigInfo,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.C1,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.C2,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.C3,
                Problem: PGroup.ProblemType.Service,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.ERSP,
                Problem: PGroup.ProblemType.General,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.ERCP,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.DigitalInputError,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.CABL,
                Problem: PGroup.ProblemType.CableError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.FirmWareGlitch,
                Problem: PGroup.ProblemType.ComError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            // Nine disabled Norvizo filler bits, 141-149.
            MyStruct(
                Name: Names.Space7,
                Problem: PGroup.ProblemType.AlertUnk,
                Length: 9,
                Enabled: false,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            // NorvizoLowDo is bit 150 and NorvizoIntLowDo bit 151, right after the filler.
            MyStruct(
                Name: Names.NorvizoLowDo,
                Problem: PGroup.ProblemType.LowDo,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.NorvizoIntLowDo,
                Problem: PGroup.ProblemType.IntLowDo,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            MyStruct(
                Name: Names.NorvizoLowAmps,
                Problem: PGroup.ProblemType.General,
                Length: 4,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );
            // NorvizoLowAmps covers 152-155, and this covers 156-159.
            MyStruct(
                Name: Names.NorvizoHighAmps,
                Problem: PGroup.ProblemType.AeratorAlert,
                Length: 4,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Norvizo
            );

            // System entries
            MyStruct(
                Name: Names.Maintenance,
                Problem: PGroup.ProblemType.ConfigInfo,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            // Maintenance is bit 160 and keeps the default NoneNorvizo system type. This one and the
            // next Seine entries are tagged individually.
            MyStruct(
                Name: Names.NoPolls,
                Problem: PGroup.ProblemType.ComError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Seine
            );
            // ClockSync, bit 162, uses the overload without SysType and so is NoneNorvizo, sitting
            // between the Seine-tagged NoPolls at 161 and ComError at 163.
            MyStruct(
                Name: Names.ClockSync,
                Problem: PGroup.ProblemType.AlertUnk,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert
            );
            MyStruct(
                Name: Names.ComError,
                Problem: PGroup.ProblemType.ComError,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Seine
            );
            MyStruct(
                Name: Names.OutTest,
                Problem: PGroup.ProblemType.OutTest,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.Seine
            );
            // DoReAlarm is the only two-bit system entry, 165-166, and shares the LowDo problem
            // type with Low_do and NorvizoLowDo.
            MyStruct(
                Name: Names.DoReAlarm,
                Problem: PGroup.ProblemType.LowDo,
                Length: 2,
                Enabled: true,
                Alarm: ItemType.Alarm,
                SysType: SystemType.Seine
            );
            // SeineMode passes NoneNorvizo explicitly, which gives the same descriptor as leaving
            // SysType out.
            MyStruct(
                Name: Names.SeineMode,
                Problem: PGroup.ProblemType.ConfigInfo,
                Length: 1,
                Enabled: true,
                Alarm: ItemType.Alert,
                SysType: SystemType.NoneNorvizo
            );
            // Space8 covers 168-191, ending the layout at bit 191 with BitPosition at 192.
            MyStruct(
                Name: Names.Space8,
                Problem: PGroup.ProblemType.AlertUnk,
                Length: 24,
                Enabled: false,
                Alarm: ItemType.None
            );
        }

        /// <summary>
        /// Registers a block of Length consecutive bits for Name and writes the same descriptor
        /// into each of them. Each int is packed as bits 0-5 problem type, bit 6 enabled, bits 7-8
        /// item type, bits 9-16 name and bits 17-18 system type; every field is cleared with its
        /// mask before being ORed in, and values wider than a field keep only their low bits. For
        /// example TestLow at BitPosition 24 with Length 2 sets Index to 24 and LengthIndex to 2,
        /// fills ints 24 and 25, and leaves BitPosition at 26. A Length of 0 records the name but
        /// writes and advances nothing.
        /// </summary>
        public unsafe void MyStruct(
            Names Name,
            int Length,
            [MarshalAs(UnmanagedType.U1)] bool Enabled,
            ItemType Alarm,
            PGroup.ProblemType Problem,
            SystemType SysType
        )
        {
            // record where this block starts
            *(Index + (int)Name) = BitPosition;
            *(LengthIndex + (int)Name) = Length;

            // write each bit
            for (int i = 0; i < Length; ++i)
            {
                // ItemType
                *((int*)Ptr + (BitPosition + i)) =
                    (*((int*)Ptr + (BitPosition + i)) & ~(0x180))
                    | (((int)Alarm & 3) << 7);

                // Enabled flag
                *((int*)Ptr + (BitPosition + i)) =
                    (*((int*)Ptr + (BitPosition + i)) & ~0x40)
                    | (Enabled
                          ? (1 << 6)
                          : (0 << 6));

                // ProblemType
                *((int*)Ptr + (BitPosition + i)) =
                    (*((int*)Ptr + (BitPosition + i)) & ~0x3F)
                    | (((int)Problem) & 0x3F);

                // Name index
                *((int*)Ptr + (BitPosition + i)) =
                    (*((int*)Ptr + (BitPosition + i)) & ~(0xFF << 9))
                    | ((((int)Name) & 0xFF) << 9);

                // SystemType (bits 17–18)
                *((int*)Ptr + (BitPosition + i)) =
                    (*((int*)Ptr + (BitPosition + i)) & ~(0x3 << 17))
                    | (((int)SysType & 3) << 17);
            }

            // advance
            BitPosition += Length;
        }

        /// <summary>
        /// Same as the full overload, with the system type fixed to SystemType.NoneNorvizo.
        /// </summary>
        public void MyStruct(
            Names Name,
            int Length,
            [MarshalAs(UnmanagedType.U1)] bool Enabled,
            ItemType Alarm,
            PGroup.ProblemType Problem
        )
        {
            // Forwards with SystemType.NoneNorvizo, so every constructor call without SysType gets
            // that tag.
            MyStruct(Name, Length, Enabled, Alarm, Problem, SystemType.NoneNorvizo);
        }

        /// <summary>
        /// Returns the block length stored by MyStruct, for example 12 for AeratorMid and 1 for
        /// Power_is_off.
        /// </summary>
        public unsafe int LocLength(Names Name)
        {
            return *(LengthIndex + (int)Name);
        }

        /// <summary>
        /// Returns the first bit of the name's block, for example 160 for Maintenance. If a name
        /// were registered twice, Index and LengthIndex would hold only the later block, although
        /// the earlier block's descriptors still carry the name.
        /// </summary>
        public unsafe int Loc(Names Name)
        {
            return *(Index + (int)Name);
        }

        /// <summary>
        /// Finds which name owns the bit through its descriptor, then subtracts that name's start.
        /// For bit 70 the owner is AeratorMid, which starts at 64, so the result is 6; for a
        /// single-bit entry such as bit 48 it is 0. Valid bits are 0-191.
        /// </summary>
        public unsafe int OffsetOfBit(int Bit)
        {
            var pos = (int)PositionName(Bit);
            return Bit - *(Index + pos);
        }

        /// <summary>
        /// Takes bits 9-16 of the descriptor, so every bit of a multi-bit block returns the same
        /// name.
        /// </summary>
        public unsafe Names PositionName(int Bit)
        {
            return (Names)((*((int*)Ptr + Bit) >> 9) & 0xFF);
        }

        /// <summary>
        /// The problem type sits in the lowest six bits, so a mask alone extracts it; for bit 46
        /// this returns the number written from PGroup.ProblemType.ProbeRange, cast to ProblemType.
        /// </summary>
        public unsafe ProblemType Group(int Bit)
        {
            return (ProblemType)((*((int*)Ptr + Bit) >> 0) & 0x3F);
        }

        /// <summary>
        /// Reads bit 6; the padding entries future2, Space4, Space7 and Space8 were registered
        /// disabled, so their bits return false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Enabled(int Bit)
        {
            return ((*((int*)Ptr + Bit) >> 6) & 1) != 0;
        }

        /// <summary>
        /// Reads bits 7-8. Bits of Space4 and Space8 give ItemType.None, while the future2 and
        /// Space7 padding still carry Alarm or Alert but are disabled.
        /// </summary>
        public unsafe ItemType AlertLevel(int Bit)
        {
            return (ItemType)((*((int*)Ptr + Bit) >> 7) & 3);
        }

        /// <summary>
        /// Returns the raw two-bit value written from a SystemType, cast to SystemTypeM, so its
        /// meaning depends on SystemTypeM using the same numbers.
        /// </summary>
        public unsafe SystemTypeM SystemUse(int Bit)
        {
            return (SystemTypeM)((*((int*)Ptr + Bit) >> 17) & 3);
        }

        /// <summary>
        /// The same shift and mask as in SystemUse are applied twice, once per accepted type. E1 at
        /// bit 128 is tagged Norvizo and NoPolls at bit 161 Seine, so both return true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool NorvizoBit(int Bit)
        {
            // True for Norvizo and for Seine entries, so Seine bits count as Norvizo here and also in
            // QuarozaBit.
            return (((*((int*)Ptr + Bit) >> 17) & 3) == (int)SystemType.Norvizo ||
                    ((*((int*)Ptr + Bit) >> 17) & 3) == (int)SystemType.Seine);
        }

        /// <summary>
        /// Because Seine entries pass both this test and NorvizoBit, the two are not complements:
        /// bit 161 returns true from each, and bit 0, AeratorLow, registered as NoneNorvizo,
        /// returns true here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool QuarozaBit(int Bit)
        {
            // True for NoneNorvizo and Seine entries. This includes every entry registered without
            // an explicit system type.
            return (((*((int*)Ptr + Bit) >> 17) & 3) == (int)SystemType.NoneNorvizo ||
                    ((*((int*)Ptr + Bit) >> 17) & 3) == (int)SystemType.Seine);
        }

        /// <summary>
        /// Both branches end in ReleaseNative, so the flag only chooses the route, not what is
        /// freed.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
        /// Frees the native buffers, then tells the runtime not to finalize this object, since
        /// nothing remains to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
