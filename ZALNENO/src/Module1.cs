using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	/// <summary>
	/// Native memory helpers: @new hands out unmanaged memory that is not zeroed, delete frees it.
	/// </summary>
	public static unsafe class Module1
	{
		public static void* @new(uint size)
		{
			return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
		}

		public static void delete(void* ptr)
		{
			Marshal.FreeHGlobal(new IntPtr(ptr));
		}

		public static void memset(void* ptr, int value, uint count)
		{
			for (uint i = 0; i < count; i++) ((byte*)ptr)[i] = (byte)value;
		}
	}
}
