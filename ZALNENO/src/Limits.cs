/*
 * Holds a 34-byte block of limit settings in unmanaged memory and exposes its fields through small
 * wrapper objects that read and write directly in that block. Both constructors allocate the block
 * and build the wrappers at fixed byte offsets; the byte-array constructor then copies serialized
 * data in and marks the object filled. FillFromArray and ArrayFromStruct move the raw bytes in and
 * out, and SetCRC stamps a checksum over the first 32 bytes into the last two. Dispose frees the
 * block, so neither this object nor its wrappers may be used after it.
 */
#pragma warning disable 618
namespace ZALNENO;

using System;
using System.Runtime.InteropServices;

public class Limits : IDisposable
{
    /// <summary>
    /// Start of the unmanaged block owned by this instance; every wrapper holds a pointer derived
    /// from it, and it is set to null by FreeMemory.
    /// </summary>
    public unsafe LimitSettings* LS;
    /// <summary>
    /// Set to true only by FillFromArray, so the parameterless constructor leaves it false.
    /// </summary>
    public bool IsFilled;

    /// <summary>
    /// Each array holds two wrappers over adjacent 16-bit values: BuoyService at bytes 0-3,
    /// CableTemp 4-7, CableProbe 8-11, ProbeUnstable 12-15, ProbeMVlower 16-19, ProbeMVupper 20-23,
    /// Temp 24-27.
    /// </summary>
    public _Item[] BuoyService;
    public _Item[] CableTemp;
    public _Item[] CableProbe;
    public _Item[] ProbeUnstable;
    public _Item[] ProbeMVlower;
    public _Item[] ProbeMVupper;
    public _Item[] Temp;
    /// <summary>
    /// Single-byte values: TestDropAllowance at bytes 28-29 and CalChangeAllowance at 30-31,
    /// leaving 32-33 for the checksum.
    /// </summary>
    public _ByteItem[] TestDropAllowance;
    public _ByteItem[] CalChangeAllowance;
    public object ThreadLock;

    #region                   Constructors
    public unsafe Limits(byte[] ByteArray, int offset) 
    {
        IsFilled = false;
        int x;
        // The block is not cleared here because FillFromArray at the end of this constructor
        // overwrites all 34 bytes.
        LS = (LimitSettings *)Marshal.AllocHGlobal(SizeOf());
        BuoyService = new _Item[2];
        CableTemp = new _Item[2];
        CableProbe = new _Item[2];
        ProbeUnstable = new _Item[2];
        ProbeMVupper = new _Item[2];
        ProbeMVlower = new _Item[2];
        Temp = new _Item[2];
        TestDropAllowance = new _ByteItem[2];
        CalChangeAllowance = new _ByteItem[2];

        for (x = 0; x < 2; x++)
        {
            // Element x of a 16-bit group sits at the group base plus 2x, e.g. CableTemp[1] is at
            // 4 + 2 = byte 6.
            BuoyService[x] = new _Item((ushort *)((byte *)LS + (x * 2)));
            CableTemp[x] = new _Item((ushort *)((byte *)LS + (2*x) + 4));
            CableProbe[x] = new _Item((ushort *)((byte *)LS + (x * 2) + 8));
            ProbeUnstable[x] = new _Item((ushort *)((byte *)LS + (x * 2) + 12));
            ProbeMVlower[x] = new _Item((ushort *)((byte *)LS + (x * 2) + 16));
            ProbeMVupper[x] = new _Item((ushort *)((byte *)LS + (x * 2) + 20));
            Temp[x] = new _Item((ushort *)((byte *)LS + (x * 2) + 24));
            TestDropAllowance[x] = new _ByteItem((byte *)((byte *)LS + x + 28));
            CalChangeAllowance[x] = new _ByteItem((byte *)((byte *)LS + x + 30));
        }
        ThreadLock = new object();
        FillFromArray(ByteArray, offset);
    }

    public unsafe Limits()
    {
        IsFilled = false;
        int x;
        LS = (LimitSettings *)Marshal.AllocHGlobal(SizeOf());
        // AllocHGlobal does not clear memory, so the block is set here before any wrapper can read
        // it.
        Module1.memset(LS, 0, (uint)SizeOf());
        BuoyService = new _Item[2];
        CableTemp = new _Item[2];
        CableProbe = new _Item[2];
        ProbeUnstable = new _Item[2];
        ProbeMVupper = new _Item[2];
        ProbeMVlower = new _Item[2];
        Temp = new _Item[2];
        TestDropAllowance = new _ByteItem[2];
        CalChangeAllowance = new _ByteItem[2];

        for (x = 0; x < 2; x++)
        {
            BuoyService[x] = new _Item((ushort *)((byte *)LS + (x*2)));
            CableTemp[x] = new _Item((ushort *)((byte *)LS + (2*x) + 4));
            CableProbe[x] = new _Item((ushort *)((byte *)LS + (x*2) + 8));
            ProbeUnstable[x] = new _Item((ushort *)((byte *)LS + (x*2) + 12));
            ProbeMVlower[x] = new _Item((ushort *)((byte *)LS + (x*2) + 16));
            ProbeMVupper[x] = new _Item((ushort *)((byte *)LS + (x*2) + 20));
            Temp[x] = new _Item((ushort *)((byte *)LS + (x*2) + 24));
            TestDropAllowance[x] = new _ByteItem((byte *)((byte *)LS + x + 28));
            CalChangeAllowance[x] = new _ByteItem((byte *)((byte *)LS + x + 30));
        }
        ThreadLock = new object();
    }

    #endregion

    #region                   Memory Handling
    private unsafe void FreeMemory()
    {
        Marshal.FreeHGlobal((IntPtr)LS);
        LS = null;
    }

    /// <summary>
    /// 32 bytes of fields plus a 2-byte checksum; it must agree with the offsets used by the
    /// wrappers and the checksum routines.
    /// </summary>
    public static int SizeOf()
    {
        return 34;
    }
    #endregion
    #region                   Serialization Routines
    public unsafe void FillFromArray(byte[] ByteArray, int offset)
    {
        // The array must end exactly where the block ends: with offset 10 its length must be 44,
        // so a longer buffer is rejected.
        if (ByteArray.Length != offset + SizeOf())
            throw new Exception("Length must be " + SizeOf());
        IntPtr myPtr = new IntPtr(LS);
        Marshal.Copy(ByteArray, offset, myPtr, SizeOf());
        IsFilled = true;
    }

    /// <summary>
    /// Returns a new copy of all 34 bytes, including the checksum.
    /// </summary>
    public unsafe byte[] ArrayFromStruct()
    {
        byte[] ByteArray = new byte[SizeOf()];

        IntPtr myPtr = new IntPtr(LS);
        Marshal.Copy(myPtr, ByteArray, 0, SizeOf());
        return ByteArray;
    }
    #endregion
    #region                   Checksum Routines
    public unsafe bool CrcValid()
    {
        // Checksums bytes 0-31 and compares the result with the 16-bit word at byte 32, read in
        // native byte order, which SetCRC writes.
        ushort CRC = UTLS.ComputeChecksum((sbyte*)LS, (uint) 32);
        if (CRC == *(ushort *)((byte *)LS + 32))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Requires both a successful fill and a matching checksum. A valid checksum over a block that
    /// was never filled does not count.
    /// </summary>
    public bool LimitsReady()
    {
        if (CrcValid() && IsFilled)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Call after changing any field through the wrappers; otherwise CrcValid compares against the
    /// old stored checksum.
    /// </summary>
    public unsafe void SetCRC()
    {
        *(ushort *)((byte *)LS + 32) = UTLS.ComputeChecksum((sbyte*)LS, 32);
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
    /// Reads and writes one 16-bit value in place through a pointer into the owning block; it keeps
    /// no copy, so it reflects any reload by FillFromArray.
    /// </summary>
    public class _Item
    {
        private unsafe ushort* MyPtr;
        public unsafe _Item(ushort* ptr)
        {
            MyPtr = ptr;
        }

        public _Item() { ;}

        public unsafe ushort Limit
        {
            get { return (*MyPtr); }
            set { *(MyPtr) = value; }
        }
    }

    public class _ByteItem
    {
        private unsafe byte* MyPtr;
        public unsafe _ByteItem(byte* ptr)
        {
            MyPtr = ptr;
        }

        public _ByteItem() { ;}

        public unsafe byte Limit
        {
            get { return (*MyPtr); }
            set { *(MyPtr) = value; }
        }
    }
}
