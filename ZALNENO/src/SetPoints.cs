/*
 * Keeps a 176-byte block of set-point settings in unmanaged memory and exposes its parts through
 * nested wrappers that read and write values and bit fields directly inside it. AllocateMemory,
 * run by both constructors, allocates the block and places each wrapper at its fixed offset; the
 * byte-array constructor then copies serialized data over it. Each Aerator wrapper builds its own
 * four ON/OFF wrappers and decodes a 32-bit option word. FillFromArray and ArrayFromStruct move
 * raw bytes, SetCRC and CrcValid handle a checksum over the first 172 bytes, and Dispose releases
 * the block every wrapper points into.
 */
#pragma warning disable 618
namespace ZALNENO;

using System;
using System.Runtime.InteropServices;

public class SetPoints : IDisposable 
{
    public unsafe SETPOINTSETTINGS * MySetPoints;
    /// <summary>
    /// Block layout: Period time words at bytes 4-11, twelve 12-byte Aerator records at 12-155,
    /// tractor backup bytes at 156-158, TractorSetDownMain bytes at 159-161, Tractor ON/OFF pairs
    /// at 162-167, Dampen bytes at 168-171 and the checksum at 172-173.
    /// </summary>
    public _Aerator[] Aerator;
    public _SetPoint[] Tractor;
    public _TP[] Period;
    public _DAMPEN[] Dampen;
    public object ThreadLock;

    #region                   Constructors
    public unsafe SetPoints(byte[] ByteArray,int offset)
    {
        ThreadLock = new object();
        // Must run before FillFromArray, which copies into the block allocated here.
        AllocateMemory();
        FillFromArray(ByteArray,offset);
    }

    public unsafe SetPoints()
    {
        ThreadLock = new object();
        AllocateMemory();
    }

    #endregion
    #region                   Memory Handling
    private unsafe void AllocateMemory()
    {
        MySetPoints = (SETPOINTSETTINGS*)Marshal.AllocHGlobal(SizeOf());
        // AllocHGlobal does not clear memory, so the block is set here before any wrapper reads
        // it; the parameterless constructor relies on this for its initial values.
        Module1.memset(MySetPoints, 0, (uint)SizeOf());
        Aerator = new _Aerator[12];
        Tractor = new _SetPoint[3];
        Period = new _TP[4];
        Dampen = new _DAMPEN[4];

        for (int x = 0; x < 3; x++)
            Tractor[x] = new _SetPoint((SETPOINT*)((byte*)MySetPoints + 162 + (x * 2)));    

        for (int x = 0; x < 4; x++)
        {
            // Dampen entries are one byte apart (168 + x), while Period entries are two bytes
            // apart (4 + 2x), so Period[3] covers bytes 10-11.
            Dampen[x] = new _DAMPEN((DAMPEN *)((byte *)MySetPoints + 168 + x));
            Period[x] = new _TP((TP *)((byte*)MySetPoints + 4 + (x * 2)));
        }

            for (int x = 0; x < 12; x++)  
            Aerator[x] = new _Aerator((PERIOD *)((byte *)MySetPoints + 12 + (x * 12)));
    }

    private unsafe void FreeMemory()
    {
        Marshal.FreeHGlobal((IntPtr)MySetPoints);
        MySetPoints = null;
    }

    /// <summary>
    /// 172 bytes covered by the checksum, 2 checksum bytes at 172-173, and 2 more bytes after them.
    /// </summary>
    public static int SizeOf()
    {
        return 176;
    }
    #endregion
    #region                   Serialization Routines
    public unsafe void FillFromArray(byte [] ByteArray,int offset)
    {
        // The array must end exactly at offset + 176, e.g. length 186 for offset 10.
        if (ByteArray.Length != offset + SizeOf())
            throw new Exception("Length must be " + SizeOf());
        IntPtr myPtr = new IntPtr(MySetPoints);
        Marshal.Copy(ByteArray, offset, myPtr, SizeOf());
    }

    public unsafe byte[]ArrayFromStruct()
    {
        byte[] ByteArray = new byte[SizeOf()];
        
        IntPtr myPtr = new IntPtr(MySetPoints);
        Marshal.Copy(myPtr, ByteArray, 0, SizeOf());
        return ByteArray;
    }
    #endregion
    #region                   Checksum Routines
    public unsafe bool CrcValid()
    {
        // Checksums bytes 0-171 and compares the result with the native-order 16-bit word at byte
        // 172.
        ushort CRC = UTLS.ComputeChecksum((sbyte*)MySetPoints, 172);
        if (CRC == *(ushort*)((byte *)MySetPoints + 172))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Call after edits made through any wrapper, indexer or setter; otherwise CrcValid compares
    /// against the old stored value.
    /// </summary>
    public unsafe void SetCRC()
    {
        *(ushort*)((byte*)MySetPoints + 172) = UTLS.ComputeChecksum((sbyte*)MySetPoints, 172);
    }
    #endregion
    #region                   Property Routines

    /// <summary>
    /// Pos 0 to 2 addresses bytes 156-158 and returns 0-255; no range check is made.
    /// </summary>
    public unsafe int get_TractorAeratorBackup(int Pos)
    {
        return *((byte *)MySetPoints + 156 + Pos);
    }

    /// <summary>
    /// Only the low 8 bits are stored, so a value of 300 is read back as 44.
    /// </summary>
    public unsafe void set_TractorAeratorBackup(int Pos, int value)
    {
        *((byte*)MySetPoints + 156 + Pos) = (byte)value;
    }

    /// <summary>
    /// IndexerName sets the name other .NET languages see for this indexer; Pos 0 to 2 maps to
    /// bytes 159-161, and set keeps only the low 8 bits.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("TractorSetDownMain")]
    public unsafe int this[int Pos]
    {
            get { return *((byte *)MySetPoints + 159 + Pos); }
            set { *((byte*)MySetPoints + 159 + Pos) = (byte) value;}
    }

    /// <summary>
    /// Raw access to the stored checksum word; setting it writes the value truncated to 16 bits
    /// without recomputing it.
    /// </summary>
    public unsafe int CRC
    {
            get { return *(ushort *)((byte *)MySetPoints + 172); }
            set { *(ushort*)((byte *)MySetPoints + 172) = (ushort)value; }
    }

    /// <summary>
    /// Each read returns a fresh copy of the whole block.
    /// </summary>
    public byte[] All
        {
            get
            {
                return this.ArrayFromStruct();
            }
        }
    #endregion
        #region                   Descrutors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                FreeMemory();
            else
            {
                FreeMemory();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    /// <summary>
    /// Treats a 16-bit word as a 15-bit time (0-32767) in bits 0-14 and an enable flag in bit 15;
    /// each setter leaves the other part unchanged.
    /// </summary>
    public class _TP
    {
        private const int TimeMask = 0x7FFF;
        private const int EnableMask = 0x8000;

        unsafe TP* TmPr;

        public unsafe _TP(TP* ptr)
        {
            TmPr = ptr;
        }

        public _TP() { ;}

        public unsafe int Time
        {
            get { return *(ushort*)TmPr & TimeMask; }
            // Example: for the word 0x8005, setting Time to 100 keeps the enable bit and gives
            // 0x8064.
            set { *(ushort*)TmPr = (ushort)((*(ushort*)TmPr & EnableMask) | (value & TimeMask)); }
        }

        public unsafe bool Enabled
        {
            get
            { 
                return ((*(ushort*)TmPr >> 15) & 1) != 0;
            }
            set
            {
                *(ushort*)TmPr = (ushort)((*(ushort*)TmPr & TimeMask) | ((value ? 1 : 0) << 15));
            }
        }
    }

    /// <summary>
    /// Treats one byte as a 7-bit maximum rise (0-127) in bits 0-6 and an enable flag in bit 7;
    /// each setter leaves the other part unchanged.
    /// </summary>
    public class _DAMPEN
    {
        private const int MaxRiseMask = 0x7F;
        private const int EnableMask = 0x80;

        unsafe DAMPEN* DaPr;

        public unsafe _DAMPEN(DAMPEN* ptr)
        {
            DaPr = ptr;
        }

        public _DAMPEN() { ;}

        public unsafe int MaxRise
        {
            get { return *(byte*)DaPr & MaxRiseMask; }
            set { *(byte*)DaPr = (byte)((*(byte*)DaPr & EnableMask) | (value & MaxRiseMask)); }
        }

        public unsafe bool Enabled
        {
            get
            {
                return ((*(byte*)DaPr >> 7) & 1) != 0;
            }
            set
            {
                *(byte*)DaPr = (byte)((*(byte*)DaPr & MaxRiseMask) | ((value ? 1 : 0) << 7));
            }
        }
    }

    /// <summary>
    /// Two consecutive bytes: ON at the pointer and OFF at the next byte, each 0-255, and each
    /// setter keeps only the low 8 bits.
    /// </summary>
    public class _SetPoint
    {
        private unsafe SETPOINT* SP;
 
        public unsafe _SetPoint(SETPOINT* ptr)
        {
            SP = ptr;
        }

        public _SetPoint() { ;}

        public unsafe int ON
        {
            get {  return  *(byte*)SP;}
            set { *(byte*)SP = (byte)value; }
        }

        public unsafe int OFF
        {
            get {  return *((byte*)SP + 1);}
            set{*((byte*)SP + 1) = (byte)value;}
        }
    }

    /// <summary>
    /// Decodes a 12-byte record: four ON/OFF pairs at bytes 0-7 and a 32-bit option word at 8-11
    /// with attachment bits 0-3, minimum run steps in bits 16-19, alternate link in 20-23, remote
    /// link in 25-28, generator in bit 30 and emergency in bit 31.
    /// </summary>
    public class _Aerator
    {
        private const int BUOYMask = 0xF;
        private const int Buoy1Flag = 1;
        private const int Buoy2Flag = 2;
        private const int CirculateFlag = 4;
        private const int RemoteFlag = 8;
        private const int GeneratorFlag = 0x40000000;
        private const int MinRunShift = 16;
        private const int MinRunStep = 15;
        private const int Remote_LinkShift = 25;
        private const int Remote_LinkMaxValue = 6;
        private const int Alternate_LinkShift = 20;
        private const int Alternate_LinkMaxValue = 12;
        private const int LinkMask = 0xF;

        private unsafe PERIOD* AR;

        /// <summary>
        /// Held only in managed memory, so it is not part of the serialized block.
        /// </summary>
        private string name;

        public _SetPoint[] Period;


        public unsafe _Aerator(PERIOD* ptr)
        {
            AR = ptr;

            Period = new _SetPoint[4];

            for (int x = 0; x < 4; x++)
                Period[x] = new _SetPoint((SETPOINT*)((byte*)AR + (x * 2)));
            name = "";
        }

        public _Aerator() { ;}

        /// <summary>
        /// Points at the option word 8 bytes into the record, read as a native-order int.
        /// </summary>
        private unsafe int* PeriodOptions
        {
            get { return (int*)((byte*)AR + 8); }
        }

        public string AeratorName
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Setting true clears all four attachment bits before setting its own, so the flags
        /// exclude each other: Buoy1 = true after Remote = true leaves only bit 0. Setting false
        /// clears all four bits, not only this one.
        /// </summary>
        public unsafe bool Buoy1
        {
            get { return ((*PeriodOptions & BUOYMask & Buoy1Flag) != 0); }
            set
            {// reset the bits and set this bit
                if (value == true)
                    *PeriodOptions = (*PeriodOptions & ~BUOYMask) | Buoy1Flag;
                else
               *PeriodOptions = *PeriodOptions & ~BUOYMask;
            }
        }

        public unsafe bool Buoy2
        {
            get { return ((*PeriodOptions & BUOYMask & Buoy2Flag) != 0); }
            set
            {// reset the bits and set this bit
                if (value == true)
                    *PeriodOptions = (*PeriodOptions & ~BUOYMask) | Buoy2Flag;
                else
                    *PeriodOptions = *PeriodOptions & ~BUOYMask;
            }
        }

        public unsafe bool Buoy2Circulate
        {
            get { return ((*PeriodOptions & BUOYMask & CirculateFlag) != 0); }
            set
            {// reset the bits and set this bit
                if (value)
                    *PeriodOptions = (*PeriodOptions & ~BUOYMask) | CirculateFlag;
                else
                    *PeriodOptions = *PeriodOptions & ~BUOYMask;
            }
        }

        public unsafe bool Remote
        {
            get { return ((*PeriodOptions & BUOYMask & RemoteFlag) != 0); }
            set
            {// reset the bits and set this bit
                if (value)
                    *PeriodOptions = (*PeriodOptions & ~BUOYMask) | RemoteFlag;
                else
                    *PeriodOptions = *PeriodOptions & ~BUOYMask;
            }
        }

        /// <summary>
        /// True when none of the four attachment bits is set, which is the state any attachment
        /// setter leaves when given false.
        /// </summary>
        public unsafe bool NoneAttached
        {
            get { return ((*PeriodOptions & BUOYMask) == 0); }
        }

        public unsafe bool Emergency
        {
            // int.MinValue is bit 31 alone and int.MaxValue is every bit except 31, so the setter
            // changes only the emergency bit.
            get { return (((*PeriodOptions >> 31) & 1) != 0); }
            set
            {
                if (value)
                    *PeriodOptions = *PeriodOptions | int.MinValue;
                else
                    *PeriodOptions = *PeriodOptions & int.MaxValue;
            }
        }

        public unsafe bool Generator
        {
            get { return (((*PeriodOptions >> 30) & 1) != 0); }
            set
            {
                if (value)
                    *PeriodOptions = *PeriodOptions | GeneratorFlag;
                else
                    *PeriodOptions = *PeriodOptions & ~GeneratorFlag;
            }
        }

        public unsafe int MinRunTime
        {
            // Stored as a 4-bit count of 15-unit steps, so readable values run from 0 to 225;
            // setting 40 stores 40 / 15 = 2, which reads back as 30.
            get { return ((*PeriodOptions >> MinRunShift) & LinkMask) * MinRunStep; }
            set { *PeriodOptions = (*PeriodOptions & ~(LinkMask << MinRunShift)) | (((value / MinRunStep) & LinkMask) << MinRunShift); }
        }

        public unsafe int Remote_Link
        {
            get { return (*PeriodOptions >> Remote_LinkShift) & LinkMask; }
            set
            {
                // Values above 6 are stored as 6 and negative values as 0, so setting 9 reads back
                // as 6.
                if (value > Remote_LinkMaxValue)
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Remote_LinkShift)) | (Remote_LinkMaxValue << Remote_LinkShift);
                else if (value < 0)
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Remote_LinkShift));
                else
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Remote_LinkShift)) | ((value & LinkMask) << Remote_LinkShift);
            }
        }

        public unsafe int AlternateLink
        {
            get { return (*PeriodOptions >> Alternate_LinkShift) & LinkMask; }
            set {
                // Same clamping in bits 20-23 with a maximum of 12: setting 15 reads back as 12,
                // and -3 as 0.
                if (value > Alternate_LinkMaxValue)
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Alternate_LinkShift)) | (Alternate_LinkMaxValue << Alternate_LinkShift);
                else if (value < 0)
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Alternate_LinkShift));
                else
                    *PeriodOptions = (*PeriodOptions & ~(LinkMask << Alternate_LinkShift)) | ((value & LinkMask) << Alternate_LinkShift);
            }
        }
    }
}
