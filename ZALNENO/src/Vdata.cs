/*
 * Gives read-only access to a native VDATA block of 16-bit readings. Each accessor reads a fixed
 * offset plus twice the aerator or buoy index. Data enters only through FillFromArray, called
 * either by the byte-array constructor or later, and ArrayFromStruct copies the block back out.
 * The parameterless constructor does no memset, so values read before a fill are whatever the
 * block held when Module1.@new returned it.
 */
using System;
using ZALNENO;
using System.Runtime.InteropServices;
namespace ZALNENO
{
unsafe public class Vdata	: IDisposable
{
	#region variables
	public VDATA* VD;
	#endregion
	#region virtual methods
    public UInt16 Amps(int Aerator)
    {
        // Readings start at byte 2 and the next group starts at 26, which leaves twelve slots for
        // indexes 0-11. For example, Amps(3) reads bytes 8-9.
        return *((UInt16*)((IntPtr)VD + 2 + Aerator * 2));
    }
    public UInt16 BuoyTestAmp(int Buoy)
    {
        // Each buoy group has two slots: test amps at 26 and 28, and cal amps at 30 and 32, ahead
        // of Battery at 34.
        return *((UInt16*)((IntPtr)VD + 26 + Buoy * 2));
    }
    public UInt16 BouyCalAmp(int Buoy)
    {
        return *((UInt16*)((IntPtr)VD + 30 + Buoy * 2));
    }
    public UInt16 Battery()
    {
        return *((UInt16*)((IntPtr)VD + 34));
    }
    public UInt16 AeratorBlowAmps(int Aerator)
    {
        // Uses the same twelve-slot spacing as Amps, running from 36 up to 60, where TestBlowAmps
        // begins.
        return *((UInt16*)((IntPtr)VD + 36 + (sizeof(UInt16) * Aerator)));
    }
    public UInt16 TestBlowAmps(int Buoy)
    {
        return *((UInt16*)((IntPtr)VD + 60 + (sizeof(UInt16) * Buoy)));
    }
    public UInt16 CalBlowAmps(int Buoy)
    {
        return *((UInt16*)((IntPtr)VD + 64 + (sizeof(UInt16) * Buoy)));
    }

    #endregion

    //Other
    static public int SizeOf()
    {
        return sizeof(VDATA);
    }
	#region New
	public Vdata(byte[] ByteArray,int offset)
	{
		//Define structures
        VD = (VDATA*)Module1.@new((uint)sizeof(VDATA));
		FillFromArray(ByteArray, offset);
	}
	
	public Vdata()
	{
        VD = (VDATA*)Module1.@new((uint)sizeof(VDATA));
		
	
	}
    #endregion

    #region IDisposable Members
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
        Module1.delete(VD);
        VD = null;
    }
    
    public void FillFromArray(byte[] ByteArray, int offset)
    {
        // Requires exactly offset + sizeof(VDATA) bytes, so the struct must sit at the array's
        // tail.
        if (ByteArray.Length != (offset + sizeof(VDATA))) { throw new Exception("Length must be " + sizeof(VDATA)); }
        IntPtr myPtr1 = (IntPtr)VD;

        System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, myPtr1, sizeof(VDATA));
    }
    public byte[] ArrayFromStruct()
    {
        byte[] bits = new byte[sizeof(VDATA)];
        IntPtr myPtr = (IntPtr)VD;
        System.Runtime.InteropServices.Marshal.Copy(myPtr, bits, 0, sizeof(VDATA));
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
