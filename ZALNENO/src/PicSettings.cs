/*
 * Holds a 220-byte settings record in native memory and copies it to and from byte arrays. A
 * 16-bit checksum at byte 216 covers bytes 0 to 215: call SetCRC after changing fields and before
 * ArrayFromStruct, and CrcValid after FillFromArray to check received data. The empty constructor
 * zeroes the block, while the other fills it from an array.
 */
using System;
using static ZALNENO.Module1;
using static ZALNENO.UTLS;

namespace ZALNENO
{
	public class PicSettings : IDisposable
	{
		private unsafe LocalSettings* LS;

		public unsafe PicSettings(byte[] ByteArray, int offset)
			: base()
		{
			LS = (LocalSettings*)@new((uint)SizeOf());
			FillFromArray(ByteArray, offset);
		}

		public unsafe PicSettings()
			: base()
		{
			LS = (LocalSettings*)@new((uint)SizeOf());
			memset(LS, 0, (uint)SizeOf());
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			delete(LS);
			LS = null;
		}

		public static int SizeOf()
		{
			return 220;
		}

		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			// The record must end the array: with offset 4 the array must be exactly 224 bytes,
			// otherwise it throws and nothing is copied.
			if (ByteArray.Length != (offset + SizeOf()))
			{
				throw new Exception("Length must be " + SizeOf());
			}
			else
			{
				IntPtr RecvPtr = new IntPtr(LS);
				System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, RecvPtr, SizeOf());
			}
		}

		public unsafe byte[] ArrayFromStruct()
		{
			byte[] result = new byte[SizeOf()];
			IntPtr SendPtr = new IntPtr(LS);
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, 0, SizeOf());
			return result;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool CrcValid()
		{
			bool result = false;
			// Bytes 216 and 217 are left out of the sum because they hold the stored checksum;
			// bytes 218 and 219 are in neither.
			if (ComputeChecksum((sbyte*)(LS), 216) == *((ushort*)((IntPtr)LS + 216)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public unsafe void SetCRC()
		{
			*((ushort*)((IntPtr)LS + 216)) = ComputeChecksum((sbyte*)(LS), 216);
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool Disposing)
		{
			if (Disposing)
			{
				Destruct();
			}
			else
			{
				// Included in case of Finalize
				ReleaseNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
