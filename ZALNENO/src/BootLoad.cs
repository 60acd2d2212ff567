using System;						//PIC Bootload Commands - Main 

namespace ZALNENO
{
	/// <summary>
	/// Holds the firmware image: a 20-byte header carrying the IV, then 112 pages of 4176 bytes (20
	/// + 112 * 4176 = 467732). Each page is an 80-byte header followed by 16 frames of 256 bytes.
	/// </summary>
	public class BootLoad : IDisposable
	{
		private unsafe _File* EncryptedFile;       //Pointer to loaded PIC image
		private bool IsReady;						//Determines if file is loaded correctly

		public unsafe BootLoad(byte[] ByteArray)
			: base()
		{
			IsReady = false;
			EncryptedFile = (_File*)Module1.@new(467732);
			FillFromArray(ByteArray);
			// Reached only if FillFromArray did not throw, so FileIsLoaded stays false after a bad
			// length.
			IsReady = true;
		}

		public unsafe BootLoad()
			: base()
		{
			EncryptedFile = (_File*)Module1.@new(467732);
			IsReady = false;
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			Module1.delete(EncryptedFile);
			EncryptedFile = null;
		}

		public static int Size_Of_File()
		{
			return 467732;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool FileIsLoaded()
		{
			return IsReady;
		}

		public unsafe void FillFromArray(byte[] ByteArray)
		{
			if (ByteArray.Length != 467732)
			{
				throw new Exception("Length must be " + 467732);
			}
			else
			{
				IntPtr RecvPtr = new IntPtr(EncryptedFile);
				System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, RecvPtr, 467732);
				IsReady = true;
			}
		}

		/// <summary>
		/// Builds an 88-byte packet: the 8-byte command text, then the page's 80-byte header. Page
		/// is not range checked and must be 0 to 111.
		/// </summary>
		public unsafe byte[] StartPageBuild(int Page)
		{
			byte[] result = new byte[88];

			//Command
			System.Text.Encoding.UTF8.GetBytes("BootF--\r").CopyTo(result, 0);

			//Copy
			IntPtr SendPtr = ((IntPtr)EncryptedFile)
											+ 20 	//File Header
											+ (Page * 4176);			//Each page
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, (8), 80); //Hard set for 8 and 80 due to different sizing between PIC and Computer

			return result;
		}

		/// <summary>
		/// Same layout as StartPageBuild, but with the chained command text.
		/// </summary>
		public unsafe byte[] StartChainedPageBuild(int Page)
		{
			byte[] result = new byte[88];

			//Command
			System.Text.Encoding.UTF8.GetBytes("BootFL-\r").CopyTo(result, 0);

			//Copy
			IntPtr SendPtr = ((IntPtr)EncryptedFile)
											+ 20 	//File Header
											+ (Page * 4176);			//Each page
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, (8), 80); //Hard set for 8 and 80 due to different sizing between PIC and Computer

			return result;
		}

		/// <summary>
		/// Returns frame Frame of page Page. Neither index is checked; Frame must be 0 to 15 to
		/// stay inside the page.
		/// </summary>
		public unsafe byte[] BuildFlash(int Page, int Frame)
		{
			byte[] result = new byte[256];

			//Copy
			IntPtr SendPtr = ((IntPtr)EncryptedFile)
											+ 20 	//File Header
											+ (Page * 4176)			//Each page
											+ 80					//Page Header
											+ (Frame * 256);		//Each packet in page
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, (0), 256);

			return result;
		}

		/// <summary>
		/// Builds a 28-byte packet: the 8-byte command, then the 20-byte file header.
		/// </summary>
		public unsafe byte[] Set_IV_Command()
		{
			byte[] result = new byte[28];

			//Command
			System.Text.Encoding.UTF8.GetBytes("BootI--\r").CopyTo(result, 0);

			//Copy
			IntPtr SendPtr = new IntPtr(EncryptedFile);	//IV at the start
			System.Runtime.InteropServices.Marshal.Copy(SendPtr, result, (8), 20);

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
	}
}
