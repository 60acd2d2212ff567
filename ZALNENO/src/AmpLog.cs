using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class AmpLog : IDisposable
    {
        private unsafe AMP_LOG* LogItems;
        private int length;

        public unsafe AmpLog(int ArrayLength)
        {
            length = ArrayLength;
            uint size;
            if ((uint)Length <= 214748364)
            {
                size = (uint)Length * 20;
            }
            else
            {
                size = 0xFFFFFFFF;
            }
            LogItems = (AMP_LOG*)Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
        }
        public static int BlockSize = 12;

        public static int SizeOf()
        {
            int functionReturnValue = 0;
            functionReturnValue = BlockSize * 20;
            return functionReturnValue;
        }
        public unsafe DateTime ReadTime(int Log)
        {
            DateTime functionReturnValue;
            functionReturnValue = UTLS.TimeConversion(LogItems[Log].TimeDate);
            return functionReturnValue;
        }
        public unsafe int AeratorAmps(int Location, int A)
        {
            int functionReturnValue;
            functionReturnValue = LogItems[Location].AeratorAmps[A];
            return functionReturnValue;
        }

        public unsafe int TestAmps(int Location, int Buoy)
        {
            int functionReturnValue;
            functionReturnValue = LogItems[Location].TestAmps[Buoy];
            return functionReturnValue;
        }
        public unsafe int CalAmps(int Location, int Buoy)
        {
            int functionReturnValue;
            functionReturnValue = LogItems[Location].CalAmps[Buoy];
            return functionReturnValue;
        }

        public unsafe void FillBlockFromArray(byte[] ByteArray, int Group)
        {
            if (ByteArray.Length != BlockSize * 20)
            {
                throw new Exception("Length must be " + (BlockSize * 20));
            }
            if ((uint)((Group + 1) * BlockSize * 20) > (uint)(length * 20))
            {
                throw new Exception("Buffer overrun at " + length);
            }

            IntPtr ptr = new IntPtr((void*)(LogItems + Group * BlockSize));
            Marshal.Copy(ByteArray, 0, ptr, BlockSize * 20);
        }

        public int Length
        {
            get
            {
                int functionReturnValue = 0;
                functionReturnValue = length;
                return functionReturnValue;
            }
        }


        #region " IDisposable Support "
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
        private unsafe void Destruct()
        {
            ReleaseNative();
        }
        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal(new IntPtr((void*)LogItems));
            LogItems = null;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
