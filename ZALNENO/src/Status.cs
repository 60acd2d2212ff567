/*
 * Decodes a 64-byte status record held in unmanaged memory into per-buoy oxygen and temperature,
 * aerator run bits and amps, buoy and remote states, operating mode, firmware version and a
 * timestamp. The byte-array constructor copies the record and then builds Alert and Alarm from its
 * ERROR and ALARM fields. The parameterless constructor builds empty ones over an unfilled buffer.
 * FillFromArray can refill the buffer later, but it leaves Alert and Alarm as they were. Dispose
 * frees the buffer and nulls MyStatus.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class Status : IDisposable
    {
        public unsafe New_Status* MyStatus;
        public ALARMS Alarm;
        public ALERTS Alert;

        public unsafe Status(byte[] ByteArray, int offset) {
            MyStatus = (New_Status*)Marshal.AllocHGlobal(64).ToPointer();
            FillFromArray(ByteArray, offset);
            Alert = new ALERTS(MyStatus->ERROR);
            Alarm = new ALARMS(MyStatus->ALARM);
        }

        public unsafe Status() {
            MyStatus = (New_Status*)Marshal.AllocHGlobal(64).ToPointer();
            Alert = new ALERTS();
            Alarm = new ALARMS();
        }
        public unsafe ushort DO(int Buoy)
        {
            return MyStatus->DO[Buoy];
        }
        public unsafe ushort WT(int Buoy)
        {
            return MyStatus->WaterTemp[Buoy];
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AeratorRunning(int Aerator)
        {
            bool functionReturnValue = false;
            // Runstate holds one bit per aerator. Aerator 2 tests mask 4, and a Runstate of 0x05
            // reports aerators 0 and 2 as running.
            if ((MyStatus->Runstate & (1 << Aerator)) != 0)
                functionReturnValue = true;
            else
                functionReturnValue = false;

            return functionReturnValue;
        }
        public unsafe int AeratorAmps(int Aerator)
        {
            return MyStatus->AeratorAmps[Aerator];
        }
        public unsafe int TestAmps(int Buoy)
        {
            // The stored test and cal values are doubled on read, so a raw 150 reports 300.
            // AeratorAmps, by contrast, returns its value unscaled.
            return MyStatus->TestAmps[Buoy] * 2;
        }
        public unsafe int CalAmps(int Buoy)
        {
            return MyStatus->CalAmps[Buoy] * 2;
        }
        public unsafe string Version()
        {
            string functionReturnValue = null;
            string tmp = null;
            functionReturnValue = "";
            // Builds the same "d.dd.d" digit string as ExtStatus.Version; for example, 2051 gives
            // "2.05.1".
            tmp = Convert.ToString((char)((MyStatus->MC_FID / 1000) + 48));
            functionReturnValue += tmp;
            tmp = ".";
            functionReturnValue += tmp;
            tmp = Convert.ToString((char)(((MyStatus->MC_FID % 1000) / 100) + 48));
            functionReturnValue += tmp;
            tmp = Convert.ToString((char)(((MyStatus->MC_FID % 100) / 10) + 48));
            functionReturnValue += tmp;
            tmp = ".";
            functionReturnValue += tmp;
            tmp = Convert.ToString((char)((MyStatus->MC_FID % 10) + 48));
            functionReturnValue += tmp;
            return functionReturnValue;
        }

        public unsafe ModeState OperationMode()
        {
            ModeState functionReturnValue;
            // Only 'M' and 'S' map to a named mode; 'n' and every other byte fall to None.
            switch (MyStatus->OperatingMode)
            {
                case ((byte)'M'):
                    functionReturnValue = ModeState.Maintenance;
                    break;
                case ((byte)'S'):
                    functionReturnValue = ModeState.Seine;
                    break;
                case ((byte)'n'):
                    functionReturnValue = ModeState.None;
                    break;
                default:
                    functionReturnValue = ModeState.None;
                    break;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Matches ExtStatus.BuoyStates value for value but is a separate type, so converting
        /// between the two needs a cast.
        /// </summary>
        public enum BuoyStates : int
        {
            SanityCheck = 0X32,
            Rock8 = 0X1B,
            Rock7 = 0X1A,
            Rock6 = 0X19,
            Rock5 = 0X18,
            Rock4 = 0X17,
            Rock3 = 0X16,
            Rock2 = 0X15,
            Rock1 = 0X14,
            CalTimeout = 14,
            TestTimeout = 13,
            PostRunCal = 12,
            PostRunPause = 11,
            Cal = 10,
            WaitCal = 9,
            RunCal = 8,
            RelayCal = 7,
            StartCal = 6,
            Test = 5,
            WaitTest = 4,
            RunTest = 3,
            RelayTest = 2,
            StartTest = 1,
            Stop = 0,
        }
        public unsafe BuoyStates BuoyState(int Buoy)
        {
            // Cast without masking, unlike ExtStatus.BuoyState, so unlisted codes pass through as
            // unnamed values.
            return (BuoyStates)MyStatus->BuoyState[Buoy];
        }
        public enum RemoteStates : int
        {
            Error = 2,
            On = 1,
            Off = 0,
        }
        public unsafe RemoteStates RemoteState()
        {
            RemoteStates functionReturnValue;
            // 0xF0 and any byte other than 0 or 1 all map to Error.
            switch (MyStatus->RemoteState)
            {
                case 0x0:
                    functionReturnValue = RemoteStates.Off;
                    break;
                case 0x1:
                    functionReturnValue = RemoteStates.On;
                    break;
                case 0xF0:
                    functionReturnValue = RemoteStates.Error;
                    break;
                default:
                    functionReturnValue = RemoteStates.Error;
                    break;
            }
            return functionReturnValue;
        }
        public enum ModeState : int
        {
            Maintenance = 1,
            None = 0,
            Seine = 2,
        }

        public unsafe DateTime TimeDate
        {
            get
            {
                return UTLS.TimeConversion(MyStatus->TimeDate);
            }
        }
        public unsafe void FillFromArray(byte[] ByteArray, int offset)
        {
            // The 64-byte record must end at the end of the array. Otherwise the method throws and
            // the buffer keeps its old contents.
            if (ByteArray.Length != offset + 64)
            {
                throw new Exception("Length must be " + (64));
            }
            else
            {
                IntPtr ptr = new IntPtr((void*)MyStatus);
                Marshal.Copy(ByteArray, offset, ptr, 64);
            }
        }

        #region " IDisposable Support "
        /// <summary>
        /// Both branches reach ReleaseNative, so the buffer is freed whatever the flag is.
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
        private unsafe void Destruct()
        {
            ReleaseNative();
        }
        private unsafe void ReleaseNative()
        {
            Marshal.FreeHGlobal(new IntPtr((void*)MyStatus));
            MyStatus = null;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
