/*
 * Decodes a 96-byte extended status record held in unmanaged memory into buoy oxygen and
 * temperature readings, aerator current and attachment, mode flags, buoy state, firmware version
 * and a timestamp. The byte-array constructor copies the record in and then builds Alert and Alarm
 * from its ERROR and ALARM fields. The parameterless constructor builds empty ones and leaves the
 * buffer unfilled. MyStatus is public, so callers can read the raw struct directly, and Dispose
 * frees the buffer and sets it to null.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class ExtStatus : IDisposable
    {
        public unsafe Extended_Status* MyStatus;
        public ALARMS Alarm;
        public ALERTS Alert;

        public unsafe ExtStatus(byte[] ByteArray, int offset) {
            MyStatus = (Extended_Status*)Marshal.AllocHGlobal(96).ToPointer();
            // The copy must come first, because Alert and Alarm are built from fields of the
            // filled buffer.
            FillFromArray(ByteArray, offset);
            Alert = new ALERTS(MyStatus->ERROR);
            Alarm = new ALARMS(MyStatus->ALARM);
        }

        public unsafe ExtStatus() {
            MyStatus = (Extended_Status*)Marshal.AllocHGlobal(96).ToPointer();
            Alert = new ALERTS();
            Alarm = new ALARMS();
        }

        public unsafe ushort DO(int Buoy)
        {
            return MyStatus->DO[Buoy];
        }
        public unsafe ushort DampenedDO(int Buoy)
        {
            return MyStatus->DampenedDO[Buoy];
        }
        public unsafe Int16 WT(int Buoy)
        {
            return MyStatus->WaterTemp[Buoy];
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AeratorRunning(int Aerator)
        {
            // Each aerator word packs three values: bits 0-9 hold the amps, bits 10-13 the
            // attachment code and bit 14 the running flag. For 0x4A05 that gives 517 amps,
            // attachment 2 (Buoy2) and running.
            return ((MyStatus->AeratorAmps[Aerator] & (1 << 14)) != 0);
        }
        public unsafe int AeratorAmps(int Aerator)
        {
            return (0x3FF & (MyStatus->AeratorAmps[Aerator]));
        }
        public unsafe int TestAmps(int Buoy)
        {
            // Only the low ten bits are kept, so results range from 0 to 1023.
            return (0x3FF & (MyStatus->Buoys[Buoy].TestAmps));
        }
        public unsafe int CalAmps(int Buoy)
        {
            return (0x3FF & (MyStatus->Buoys[Buoy].CALAmps));
        }
        public unsafe string Version()
        {
            string functionReturnValue = null;
            string tmp = null;
            functionReturnValue = "";
            // Splits MC_FID into decimal digits and adds 48 to turn each into its character,
            // giving "d.dd.d"; for example, 1234 becomes "1.23.4". Values of 10000 or more give a
            // non-digit first character.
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
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool MaintMode()
        {
            // Mode holds six flags in bits 0 to 5, and each method reads one of them.
            return ((MyStatus->Mode & (1)) != 0);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SeineMode()
        {
            return ((MyStatus->Mode & (1 << 1)) != 0);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Buoy1Off()
        {
            return ((MyStatus->Mode & (1 << 2)) != 0);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Buoy2Off()
        {
            return ((MyStatus->Mode & (1 << 3)) != 0);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GeneratorOn()
        {
            return ((MyStatus->Mode & (1 << 4)) != 0);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DampDoActive()
        {
            return ((MyStatus->Mode & (1 << 5)) != 0);
        }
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
            // Only the low byte is kept, and codes not listed in BuoyStates come back as unnamed
            // enum values.
            return (BuoyStates)(0xFF & (MyStatus->Buoys[Buoy].BuoyState));
        }

        public enum AttachStates : int
        {
            None = 0,
            Remote = 8,
            Buoy2Circulate = 4,
            Buoy2 = 2,
            Buoy1 = 1,
        }
        public unsafe AttachStates Attachments(int Aerator)
        {
            // The four attachment bits can combine, so a code of 3 returns an unnamed value with
            // both Buoy1 and Buoy2 set.
            return (AttachStates)((MyStatus->AeratorAmps[Aerator] >> 10) & 0x0F);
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
            // The record must end exactly at the end of the array; for example, offset 4 needs a
            // 100-byte array. Refilling does not rebuild Alert or Alarm.
            if (ByteArray.Length != offset + 96)
            {
                throw new Exception("Length must be " + (96));
            }

            IntPtr ptr = new IntPtr((void*)MyStatus);
            Marshal.Copy(ByteArray, offset, ptr, 96);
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
