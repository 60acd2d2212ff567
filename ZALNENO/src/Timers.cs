/*
 * Wraps a native TIMERS block. It holds eight _OOPTimer views, each with three start/end periods
 * and enabled, type and started bytes, plus one flag byte per aerator at TMR + 96 that the paired
 * Single, Daily, Multi and Emer methods set, clear and test. Views and flag methods write the
 * block in place, so ArrayFromStruct returns edits immediately. Bytes come in through
 * FillFromArray. SetCRC refreshes the stored checksum over the first 108 bytes, which CrcValid
 * then checks.
 */
using System;
using ZALNENO;
using System.Runtime.InteropServices;
namespace ZALNENO
{
unsafe public class Timers	: IDisposable
{
	#region variables
	public TIMERS* TMR;
	#endregion
    #region OOP Timers
    /// <summary>
    /// Each timer stores this as a single byte at offset 13. The named values run from 1 to 7, so a
    /// zeroed block reads as the unnamed value 0, and any other out-of-range byte also casts
    /// through unchecked.
    /// </summary>
    public enum TimerTypes
    {
        Single = 1,
        Daily = 2,
        Multi = 3,
        SplitDaily = 4,
        SplitMult = 5,
        User = 6,
        Emer = 7
    }
    /// <summary>
    /// Two signed 16-bit fields: the start at offset 0 and the end at offset 2 from MyPtr.
    /// </summary>
    public class _TimerPeriod
    {
        private TimerPeriod* MyPtr = null;
	    public _TimerPeriod(TimerPeriod* ptr)
	    {
            MyPtr = ptr;
	    }
        public _TimerPeriod()
        {
        }
        public Int16 StartMinute
        {
            get
            {
                return (Int16)((*((Int16*)MyPtr)));
            }
            set
            {
                *((Int16*)MyPtr) = (Int16)value;
            }
        }
        public Int16 EndMinute
        {
            get
            {
                return (Int16)((*((Int16*)((IntPtr)MyPtr + 2))));
            }
            set
            {
                *((Int16*)((IntPtr)MyPtr + 2)) = (Int16)value;
            }
        }

    }
    public class _OOPTimer
    {
        private OOP_TIMER* MyPtr = null;
        public _TimerPeriod[] Time;
	    public _OOPTimer(OOP_TIMER* ptr)
	    {
            MyPtr = ptr;
            Time = new _TimerPeriod[3];
            // Periods are laid out back to back at a stride of sizeof(TimerPeriod). The fixed
            // offset 12 used below for Enabled lines up with three 4-byte periods.
            for (int i = 0; i < 3; i++) { Time[i] = new _TimerPeriod((TimerPeriod*)((IntPtr)MyPtr + i * sizeof(TimerPeriod))); }
	    }
        public _OOPTimer()
        {
            // Throws so that no timer view can exist without a pointer into the block.
            throw new Exception("Must be initialized properly");
        }
        /// <summary>
        /// The getter treats any nonzero byte as true. The setter writes the bool straight into
        /// that byte, since ANDing with true leaves value unchanged.
        /// </summary>
        public bool Enabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {  return (((*((byte*)((IntPtr)MyPtr + 12)))) != 0);}
            [param: MarshalAs(UnmanagedType.U1)]
            set  { bool tmp = true; *((bool*)((IntPtr)MyPtr + 12)) = (bool)(value & tmp); }

        }
        public TimerTypes Type
        {
            get { TimerTypes a = (TimerTypes)(*((byte*)((IntPtr)MyPtr + 13))); return a; }
            set { *((sbyte*)((IntPtr)MyPtr + 13 )) = (sbyte)value; }
        }
        public bool Started
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (((*((byte*)((IntPtr)MyPtr + 14)))) != 0); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { bool tmp = true; *((bool*)((IntPtr)MyPtr + 14)) = (bool)(value & tmp); }
        }
    }

    #endregion
    #region virtual methods
    /// <summary>
    /// Each aerator has one flag byte at TMR + 96 + Aerator, with Aerator added to the address as
    /// given. Bits 0 to 7 belong, in order, to Single1, Single2, Daily1, Daily2, Multi1, Multi2,
    /// Emer1 and Emer2, and each setter changes only its own bit. For example, a byte of 0x05 reads
    /// as Single1 and Daily1 on and all others off.
    /// </summary>
    public void Single1(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x01;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (0));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Single1(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (0)))) != 0);
    }

    public void Single2(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x02;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (1));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Single2(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (1)))) != 0);
    }

    public void Daily1(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x04;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (2));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Daily1(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (2)))) != 0);
    }


    public void Daily2(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x08;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (3));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Daily2(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (3)))) != 0);
    }

    public void Multi1(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x10;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (4));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Multi1(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (4)))) != 0);
    }
    public void Multi2(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x20;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (5));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Multi2(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (5)))) != 0);
    }
    public void Emer1(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= 0x40;
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= ~(1 << (6));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Emer1(int Aerator)
    {
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (6)))) != 0);
    }

    public void Emer2(int Aerator, [MarshalAs(UnmanagedType.U1)] bool v)
    {
        // 0x80 does not fit in an sbyte, so both constants here are cast in an unchecked context
        // to reach bit 7.
        if (v)
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) |= unchecked((sbyte)0x80);
        }
        else
        {
            *((sbyte*)((IntPtr)TMR + 96 + Aerator)) &= unchecked((sbyte)~(1 << (7)));
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Emer2(int Aerator)
    {
        // The sbyte is sign-extended to int before the AND, but masking with 0x80 still isolates
        // bit 7, so a byte of 0x80 reads as true.
        return (((*((sbyte*)((IntPtr)TMR + 96 + Aerator)) & (1 << (7)))) != 0);
    }
    #endregion

    //Other
    public _OOPTimer[] Timer;
	#region New
	public Timers(byte[] ByteArray,int offset)
	{
		//Define structures
		TMR = (TIMERS*)Module1.@new((uint)sizeof(TIMERS));
        Timer = new _OOPTimer[8];
        // Timer views are placed over consecutive OOP_TIMER slots from the start of the block
        // before the fill. They hold only pointers, so this fill and any later one show through
        // them.
        for (int i = 0; i < 8; i++) { Timer[i] = new _OOPTimer((OOP_TIMER*)((IntPtr)TMR + i * sizeof(OOP_TIMER))); }
		FillFromArray(ByteArray, offset);
	}
	
	public Timers()
	{
		//Define structures
        TMR = (TIMERS*)Module1.@new((uint)sizeof(TIMERS));
        // Zeroing leaves every timer disabled and not started, with type 0, zero periods and all
        // aerator flag bits clear.
        Module1.memset(TMR, 0, (uint)sizeof(TIMERS));
        Timer = new _OOPTimer[8];
        for (int i = 0; i < 8; i++) { Timer[i] = new _OOPTimer((OOP_TIMER*)((IntPtr)TMR + i * sizeof(OOP_TIMER))); }

	
	}
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Both branches end in ReleaseNative, which passes TMR to Module1.delete and nulls it. Timer
    /// views still point into that block, so they must not be used afterwards.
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
    private void Destruct()
    {
        ReleaseNative();
    }
    private void ReleaseNative()
    {
        Module1.delete(TMR);
        TMR = null;
    }

    /// <summary>
    /// Gives callers the exact byte count that FillFromArray expects after the offset.
    /// </summary>
    static public int SizeOf()
    {
        return sizeof(TIMERS);
    }
    public void FillFromArray(byte[] ByteArray, int offset)
    {
        // The array must end exactly where the struct does, making it offset + sizeof(TIMERS)
        // bytes long.
        if (ByteArray.Length != (offset + sizeof(TIMERS))) { throw new Exception("Length must be " + sizeof(TIMERS)); }
        IntPtr myPtr1 = (IntPtr)TMR;

        System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, myPtr1, sizeof(TIMERS));
    }
    public byte[] ArrayFromStruct()
    {
        byte[] bits = new byte[sizeof(TIMERS)];
        IntPtr myPtr = (IntPtr)TMR;
        System.Runtime.InteropServices.Marshal.Copy(myPtr, bits, 0, sizeof(TIMERS));
        return bits;

    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool CrcValid()
    {
        bool result;
        // Only the first 108 bytes feed the checksum, and it must equal the stored CRC for the
        // result to be true.
        if (UTLS.ComputeChecksum((sbyte*)TMR, 108) == TMR->CRC)
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }
    public void SetCRC()
    {
        // Run after editing timers or flags so the stored CRC matches the current bytes.
        TMR->CRC = UTLS.ComputeChecksum((sbyte*)TMR, 108);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
}
