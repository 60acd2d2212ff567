/*
 * Wraps a 32-byte native block that holds two 16-byte records and gives a read-only _DO view onto
 * each. The constructor gets the block from Module1.@new and places DO[0] at its start and DO[1]
 * at byte 16. FillFromArray copies raw bytes in, the views read fields in place, and
 * ArrayFromStruct copies the bytes back out. The views only borrow DOS and keep no copy of it, so
 * they show whatever the block holds at that moment and must not be used after Dispose passes it
 * to Module1.delete.
 */
using System;
using ZALNENO;
using System.Runtime.InteropServices;
namespace ZALNENO
{
unsafe public class DOInfo	: IDisposable
{
	#region variables
	public DOStruct* DOS;
    #endregion
    #region classes
    /// <summary>
    /// Reads one 16-byte record as eight consecutive 16-bit fields at offsets 0, 2, 4 and so on up
    /// to 14 from MyPtr.
    /// </summary>
    public class _DO
    {
        private DOStruct* MyPtr = null;
	    public _DO(DOStruct* ptr)
	    {
            MyPtr = ptr;
	    }
        public _DO()
        {
        }
        public UInt16 DiO
        {
            get
            {
              return *((UInt16*)(MyPtr));
            }
        }
        public UInt16 WT
        {
            get
            {
                // The field is read as signed and then reinterpreted, so a stored -1 comes back as
                // 65535, the same result as an unsigned read.
                return (UInt16)(*((Int16*)((IntPtr)MyPtr + 2)));
            }
        }
        public UInt16 CAMV
        {
            get
            {
               return *((UInt16*)((IntPtr)MyPtr + 4));
            }
        }
        public UInt16 LastMV
        {
            get
            {
               return *((UInt16*)((IntPtr)MyPtr + 6));
            }
        }
        public UInt16 CalcSolu
        {
            get
            {
               return *((UInt16*)((IntPtr)MyPtr + 8));
            }
        }
        public UInt16 CAWT
        {
            get
            {
               return *((UInt16*)((IntPtr)MyPtr + 10));
            }
        }
        public UInt16 CO2
        {
            get
            {
               return *((UInt16*)((IntPtr)MyPtr + 12));
            }
        }
        public Status.BuoyStates BuoyState
        {
            get
            {
                // The raw 16-bit value is cast without a range check, so a number outside the enum
                // comes back as an unnamed BuoyStates value.
                return (Status.BuoyStates)(*((UInt16*)((IntPtr)MyPtr + 14)));
            }
        }
    }
    #endregion
    #region arrays
    public _DO[] DO;
    #endregion
    //Other
    #region New
	public DOInfo()
	{
		//Define structures
    	DOS = (DOStruct*)Module1.@new(32);
		//Create objects
        DO = new _DO[2];
		DO[0] = new _DO(DOS);
		DO[1] = new _DO((DOStruct*)((IntPtr)DOS + 16));
	}
    #endregion
    #region IDisposable Members
    /// <summary>
    /// Both branches end in ReleaseNative, which passes DOS to Module1.delete and sets the field to
    /// null.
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
        Module1.delete(DOS);
        DOS = null;
    }

    public void FillFromArray(byte[] ByteArray)
    {
        // Only an array of exactly 32 bytes is accepted, and the copy overwrites both records at
        // once.
        if (ByteArray.Length != (32)) { throw new Exception("Length must be " + 32); }
        IntPtr myPtr = (IntPtr)DOS;
    	System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, myPtr, ByteArray.Length);
    }
    public byte[] ArrayFromStruct()
    {
	    byte[] bits = new byte[32];
	    IntPtr myPtr = (IntPtr)DOS;
    	System.Runtime.InteropServices.Marshal.Copy(myPtr, bits, 0, 32);
        return bits;

    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
}
