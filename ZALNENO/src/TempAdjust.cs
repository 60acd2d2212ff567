/*
 * Holds an 8-byte native block of four 16-bit words and copies it to and from byte arrays. Both
 * constructors point Temp[0] and Temp[1] at byte offsets 0 and 2 and RealTemp[0] and RealTemp[1]
 * at 4 and 6, so reading or writing an _Item value goes straight to the block. The array
 * constructor then fills the block from the array. Dispose frees the block, after which the _Item
 * views must not be used.
 */
using System;
using static ZALNENO.Module1;						//IFC - Temperature Adjust

namespace ZALNENO
{
	public class TempAdjust : IDisposable
	{
		public unsafe TempAdjustment* TA;       // MAX sensors
		public _Item[] Temp;
		public _Item[] RealTemp;
		public object ThreadLock;

		public unsafe TempAdjust(byte[] ByteArray, int offset)
			: base()
		{
			TA = (TempAdjustment*)@new((uint)SizeOf());
			int i;

			Temp = new _Item[2];
			RealTemp = new _Item[2];
			i = 0;
			while (i < 2)
			{
				// Sensor i maps to Temp at offset 2i and RealTemp at 4 + 2i, so sensor 1 uses
				// offsets 2 and 6.
				Temp[i] = new _Item((ushort*)(((IntPtr)TA) + (i * 2)));
				RealTemp[i] = new _Item((ushort*)(((IntPtr)TA) + (4 + (i * 2))));
				i += 1;
			}
			ThreadLock = new object();
			FillFromArray(ByteArray, offset);
		}

		public unsafe TempAdjust()
			: base()
		{
			TA = (TempAdjustment*)@new((uint)SizeOf());
			int i;

			Temp = new _Item[2];
			RealTemp = new _Item[2];
			i = 0;
			while (i < 2)
			{
				Temp[i] = new _Item((ushort*)(((IntPtr)TA) + (i * 2)));
				RealTemp[i] = new _Item((ushort*)(((IntPtr)TA) + (4 + (i * 2))));
				i += 1;
			}
			ThreadLock = new object();
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			delete(TA);
			TA = null;
		}

		public static int SizeOf()
		{
			return 8;
		}

		public unsafe void FillFromArray(byte[] ByteArray, int offset)
		{
			// The eight bytes must end the array: offset 10 needs an 18-byte array, otherwise it
			// throws and nothing is copied.
			if (ByteArray.Length != (offset + SizeOf()))
			{
				throw new Exception("Length must be " + SizeOf());
			}
			else
			{
				IntPtr RecvPtr = new IntPtr(TA);
				System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, RecvPtr, SizeOf());
			}
		}

		public unsafe byte[] ArrayFromStruct()
		{
			byte[] result = new byte[SizeOf()];
			IntPtr SendPtr = new IntPtr(TA);
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, 0, SizeOf());
			return result;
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

		/// <summary>
		/// Reads and writes one 16-bit word at the address it was given, with no conversion.
		/// </summary>
		public class _Item
		{
			private unsafe ushort* MyPtr;

			public unsafe _Item(ushort* ptr)
				: base()
			{
				MyPtr = ptr;
			}

			public _Item()
				: base()
			{
			}
			public unsafe ushort Value
			{
				get
				{
					return *((ushort*)MyPtr);
				}
				set
				{
					*((ushort*)MyPtr) = value;
				}
			}
		}
	}
}
