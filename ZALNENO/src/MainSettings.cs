/*
 * Holds a native MAINSETTINGS block and exposes its packed settings through small view objects
 * that read and write the block in place. Both constructors place the same views at fixed byte
 * offsets. One then copies bytes in from an array, and the other zeroes the block. An edit through
 * a view changes the block directly, so ArrayFromStruct returns it at once. SetCRC must be called
 * after changes for CrcValid to report true. ThreadLock is a shared object for callers to lock
 * around access, and nothing in the class locks it.
 */
using System;
using ZALNENO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace ZALNENO
{
unsafe public class MainSettings : IDisposable
{
    #region variables
    public MAINSETTINGS* MS;
    #endregion
    #region classes
    /// <summary>
    /// Packs three 10-bit values into one 32-bit int: Low in bits 0-9, Mid in bits 10-19 and High
    /// in bits 20-29. No getter or setter reads or writes bits 30 and 31.
    /// </summary>
    public class _AmpLimit
    {
        private AMPLIMIT* MyPtr = null;
	    public _AmpLimit(AMPLIMIT* ptr)
	    {
            MyPtr = ptr;
	    }
        public _AmpLimit()
        {
        }

        public UInt32 Low
        {
            get
            {
                return (UInt32)((int)(*((int*)MyPtr)) & 0x000003FF);
            }
            // A value wider than 10 bits is cut to its low 10 bits, so 1500 is stored as 476, and
            // the Mid and High bits keep their values.
            set
            {
                *((int*)MyPtr) = (*(int*)MyPtr & ~0x000003FF) | (int)(value & 0x000003FF);
            }
        }
        public uint Mid
        {
            get
            {
                return (uint)(((uint)(*((int*)MyPtr)) >> 10) & 0x000003FF);
            }
            // Clears bits 10-19 with the mask 0x000FFC00 and then ORs in the shifted value, so
            // setting Mid to 5 puts 5 << 10 = 5120 into a cleared field.
            set
            {
                *((int*)MyPtr) = (*(int*)MyPtr & ~0x000FFC00) | (int)((value & 0x000003FF) << 10);
            }
        }

        public uint High
        {
            get
            {
                return (uint)(((uint)(*((int*)MyPtr)) >> 20) & 0x000003FF);
            }
            set
            {
                *((int*)MyPtr) = (*(int*)MyPtr & ~0x3FF00000) | (int)((value & 0x000003FF) << 20);
            }
        }
    }
    /// <summary>
    /// Views two adjacent bytes, with SetPoint at byte 0 and Reset at byte 1.
    /// </summary>
    public class _Limit
    {

        private LIMIT* MyPtr = null;
	    public _Limit(LIMIT* ptr)
	    {
            MyPtr = ptr;
	    }
        public _Limit()
        {
        }
        public uint SetPoint
        {
            get
            {
                return (uint)(*(byte*)(MyPtr));

            }
            // Only the low 8 bits are stored, so 300 becomes 44. A value of 200 is written as the
            // byte 0xC8 and reads back as 200 because the getter reads an unsigned byte.
            set
            {
                *((sbyte*)MyPtr) = (sbyte)value;
            }
        }
        public uint Reset
        {
            get
            {
                return (uint)(*((byte*)MyPtr + 1));

            }
            set
            {
                *((sbyte*)MyPtr + 1) = (sbyte)value;

            }
        }
    }
    #endregion
    #region arrays
    public MainSettings._AmpLimit[] AeratorAmpLimit;
    public MainSettings._AmpLimit[] TestAmpLimits;
    public MainSettings._AmpLimit[] CalAmpLimits;
    public MainSettings._Limit[] LowDO;
    public MainSettings._Limit[] IntLowDO;
    #endregion
    #region independent vars
    public MainSettings._Limit DoTrend;
    public MainSettings._Limit Prior24Temp;
    public MainSettings._Limit Prior24DO;
    #endregion
    //Other
    public Object ThreadLock = null;//Used for multi-thread protection
    public MainSettings(byte[] ByteArray, int offset)
    {
        //Define structures
        MS = (MAINSETTINGS*)Module1.@new((uint)sizeof(MAINSETTINGS));
        //Create objects
        AeratorAmpLimit = new _AmpLimit[12];
        // The hard-coded offsets line up with a 4-byte AMPLIMIT: 8 + 12 * 4 = 56, where
        // TestAmpLimits begins, and 56 + 2 * 4 = 64, where CalAmpLimits begins.
        for (int i = 0; i < 12; i++) { AeratorAmpLimit[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 8 + i * sizeof(AMPLIMIT))); }
        TestAmpLimits = new _AmpLimit[2];
        CalAmpLimits = new _AmpLimit[2];
        LowDO = new _Limit[2];
        IntLowDO = new _Limit[2];
        for (int i = 0; i < 2; i++)
        {
            TestAmpLimits[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 56 + i * sizeof(AMPLIMIT)));
            CalAmpLimits[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 64 + i * sizeof(AMPLIMIT)));
            // Limits are spaced two bytes apart, so LowDO covers bytes 72-75 and IntLowDO covers
            // 76-79. DoTrend and the two Prior24 views follow at 84, 86 and 88.
            LowDO[i] = new _Limit((LIMIT*)((IntPtr)MS + 72 + i * 2));
            IntLowDO[i] = new _Limit((LIMIT*)((IntPtr)MS + 76 + i * 2));
        }
        DoTrend = new _Limit((LIMIT*)((IntPtr)MS + 84));
        Prior24Temp = new _Limit((LIMIT*)((IntPtr)MS + 86));
        Prior24DO = new _Limit((LIMIT*)((IntPtr)MS + 88));
        ThreadLock = new Object();

        // The copy overwrites every byte of the block, so this constructor has no need for the
        // memset the other constructor does.
        FillFromArray(ByteArray, offset);
    }
    /// <summary>
    /// Same layout as the other constructor but the native block is zeros until filled.
    /// </summary>
    public MainSettings()
    {
        //Define structures
        MS = (MAINSETTINGS*)Module1.@new((uint)sizeof(MAINSETTINGS));
        Module1.memset(MS, 0, (uint)sizeof(MAINSETTINGS));
        //Create objects
        AeratorAmpLimit = new _AmpLimit[12];
        for (int i = 0; i < 12; i++) { AeratorAmpLimit[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 8 + i * sizeof(AMPLIMIT))); }
        TestAmpLimits = new _AmpLimit[2];
        CalAmpLimits = new _AmpLimit[2];
        LowDO = new _Limit[2];
        IntLowDO = new _Limit[2];
        for (int i = 0; i < 2; i++)
        {
            TestAmpLimits[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 56 + i * sizeof(AMPLIMIT)));
            CalAmpLimits[i] = new _AmpLimit((AMPLIMIT*)((IntPtr)MS + 64 + i * sizeof(AMPLIMIT)));
            LowDO[i] = new _Limit((LIMIT*)((IntPtr)MS + 72 + i * 2));
            IntLowDO[i] = new _Limit((LIMIT*)((IntPtr)MS + 76 + i * 2));
        }
        DoTrend = new _Limit((LIMIT*)((IntPtr)MS + 84));
        Prior24Temp = new _Limit((LIMIT*)((IntPtr)MS + 86));
        Prior24DO = new _Limit((LIMIT*)((IntPtr)MS + 88));
        ThreadLock = new Object();
    
    }
    #region IDisposable Members
    /// <summary>
    /// Both paths free the same native block and clear the pointer, so a second Dispose frees nothing.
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
        Module1.delete(MS);
        MS = null;
    }

    /// <summary>
    /// Lets callers size or slice a buffer before constructing, since FillFromArray demands exactly
    /// offset + SizeOf() bytes.
    /// </summary>
    static public int SizeOf()
    {
        return sizeof(MAINSETTINGS);
    }
    public void FillFromArray(byte[] ByteArray, int offset)
    {
        // The struct must end exactly at the array's end: with offset 10, the array must hold 10 +
        // sizeof(MAINSETTINGS) bytes and no more.
        if (ByteArray.Length != (offset + sizeof(MAINSETTINGS))) { throw new Exception("Length must be " + (sizeof(MAINSETTINGS) + offset)); }
        IntPtr myPtr1 = (IntPtr)MS;

        System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, myPtr1, sizeof(MAINSETTINGS));
    }
    public byte[] ArrayFromStruct()
    {
        byte[] bits = new byte[sizeof(MAINSETTINGS)];
        IntPtr myPtr = (IntPtr)MS;
        System.Runtime.InteropServices.Marshal.Copy(myPtr, bits, 0, sizeof(MAINSETTINGS));
        return bits;

    }
    [return: MarshalAs(UnmanagedType.U1)]
    public bool CrcValid()
    {
        bool result;
        // The checksum covers the first 92 bytes of the block and is compared with the stored CRC
        // field.
        if (UTLS.ComputeChecksum((sbyte*)MS, 92) == MS->CRC)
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
        // Call this after any edit through the views, or CrcValid will compare against the old
        // stored value.
        MS->CRC = UTLS.ComputeChecksum((sbyte*)MS, 92);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
}
