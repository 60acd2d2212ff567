/*
 * Converts between compact binary forms and .NET values: a packed 32-bit date-time word, a CRC-16
 * over raw bytes, base-40 three-character IDs and 16-byte zero-padded text buffers. The
 * TimeConversion and ConvertString overload pairs each share one layout, so a change to one side
 * needs the same change on the other. The slot functions number 15-minute (Quaroza) or 20-minute
 * (Norvizo) periods in a 32-day ring counted from a fixed start. The FromSlot functions map a slot
 * back to a time by stepping back from the current slot.
 */
using System;


namespace ZALNENO
{
    public class UTLS
    {
        public enum IndicatorColors 
        {
            Gray = 0x00,
            Green = 0x01,
            Yellow = 0x02,
            Red = 0x03
        };
        /// <summary>
        /// Bits: seconds 0-5, minutes 6-11, hours 12-16, day 17-21, month 22-25, year minus 2000 in
        /// 26-31. The masks together clear all 32 bits, so old contents never survive, and years
        /// outside 2000..2063 wrap. Hour 10, minute 30 and second 45 give low bits 0xA7AD.
        /// </summary>
        public unsafe static void TimeConversion(DateTime DT, DATETIME* Value)
        {
            int Day, Hour, Min, Month, Sec, Year;

            Day = DT.Day;
            *(int*)Value = (*(int*)Value & ~0x003E0000) | ((Day & 0x1F) << (17));
            Hour = DT.Hour;
            *(int*)Value = (*(int*)Value & ~0x0001F000) | ((Hour & 0x1F) << (12));
            Min = DT.Minute;
            *(int*)Value = (*(int*)Value & ~0x00000FC0) | ((Min & 0x3F) << (6));
            Month = DT.Month;
            *(int*)Value = (*(int*)Value & ~0x03C00000) | ((Month & 0x0F) << (22));
            Sec = DT.Second;
            *(int*)Value = (*(int*)Value & ~0x0000003F) | ((Sec & 0x3F));
            Year = DT.Year;
            *(int*)Value = (*(int*)Value & 0x03FFFFFF) | (((Year-2000) & 0x3F) << (26));
        }
        /// <summary>
        /// Unpacks a time word. A word that holds no valid date, such as an unwritten slot, gives
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime TimeConversion(DATETIME Value)
        {
            uint W = Value.Word;
            int Year = 2000 + (int)(W >> 26 & 0x3F);
            int Month = (int)(W >> 22 & 0x0F);
            int Day = (int)(W >> 17 & 0x1F);
            int Hour = (int)(W >> 12 & 0x1F);
            int Min = (int)(W >> 6 & 0x3F);
            int Sec = (int)(W & 0x3F);
            // Month is tested first because DaysInMonth throws for a month outside 1..12.
            if (Month < 1 || Month > 12 || Day < 1 || Day > DateTime.DaysInMonth(Year, Month) ||
                Hour > 23 || Min > 59 || Sec > 59)
                return DateTime.MinValue;
            return new DateTime(Year, Month, Day, Hour, Min, Sec);
        }
        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, seed 0xFFFF) over Length bytes.
        /// </summary>
        public unsafe static ushort ComputeChecksum(sbyte* Data, uint Length)
        {
            return ComputeChecksum(Data, Length, 0xFFFF);
        }
        /// <summary>
        /// The same CRC continued from Seed, so a stream can be fed a byte at a time.
        /// </summary>
        public unsafe static ushort ComputeChecksum(sbyte* Data, uint Length, ushort Seed)
        {
            uint Crc = Seed;
            // Zero length returns Seed; feeding one result in as the next Seed matches a single
            // pass over both ranges.
            for (uint i = 0; i < Length; i++)
            {
                // Casting through byte keeps bytes above 127 from sign-extending.
                Crc ^= (uint)(byte)Data[i] << 8;
                for (int b = 0; b < 8; b++)
                    Crc = (Crc & 0x8000) != 0 ? (Crc << 1) ^ 0x1021 : Crc << 1;
            }
            return (ushort)Crc;
        }
        /// <summary>
        /// Three-character radio ID, base 40 over the same alphabet as the radio addresses: "A1B"
        /// is 10*1600 + 1*40 + 11 = 16051. Text that is not three such characters gives 0.
        /// </summary>
        public static int ConvTo3(string ID)
        {
            int Value = 0;
            if (ID == null || ID.Length != 3)
                return 0;
            // Lowercase is accepted; any miss gives 0, the same value as "000".
            foreach (char c in ID.ToUpperInvariant())
            {
                int Place = IDChars.IndexOf(c);
                if (Place < 0)
                    return 0;
                Value = Value * 40 + Place;
            }
            return Value;
        }
        /// <summary>
        /// Inverse of ConvTo3. Values outside 0..63999 give "???".
        /// </summary>
        public static string ConvFrom3(int ID)
        {
            if (ID < 0 || ID >= 40 * 1600)
                return "???";
            // The leading "" makes + join strings instead of adding char codes.
            return "" + IDChars[ID / 1600] + IDChars[ID % 1600 / 40] + IDChars[ID % 40];
        }
        private const string IDChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^";
        /// <summary>
        /// Returns at most 15 characters, stopping at a zero or any byte outside 1..122, which
        /// includes every negative sbyte.
        /// </summary>
        public unsafe static string ConvertString(sbyte* From)
        {
            int i;
            string Working=null;
            
            i = 0;
            Working = "";
            while (From[i] != 0 && i < 15)
            {
                if (From[i] <= 122 && From[i] > 0)
                {
                    ushort SINGLE= (ushort)From[i];
                    i++;
                    Working += (char)SINGLE;
                }
                else
                    break;
            }
            return Working;
        }

        public unsafe static void ConvertString(string From, sbyte* To)
        {
            int i;

            // To needs 16 writable bytes; a string of 16 or more characters fills them all,
            // leaving no terminating zero.
            for (int j = 0; j < 16; j++)
            {
                To[j] = 0;
            }
            for (i = 0; i < From.Length; i++)
            {
                if (i > 15)
                    break;
                To[i] = (sbyte)From[i];
            }

        }
        /// <summary>
        /// The added minute cancels the 00:01 in Start, so slots change on the clock's quarter
        /// hours.
        /// </summary>
        public static int GetQuarozaSlot()
        {
            DateTime T = DateTime.Now;
            return GetQuarozaSlotFromDate(  T.AddMinutes(1) );
        }
        public static int GetQuarozaSlotFromDate(DateTime DTime) {
            
            int Days;
            DateTime Start;
            long Value, H, M;

            Start = new DateTime(2010, 1, 1, 0, 1, 0);
            DateTime Test = DTime;
            
            TimeSpan DT;
            
            DT = Test-Start;
            Value = (long)(DT.TotalDays);
            // Keeping five bits of the day count makes slots repeat every 32 days, 0..3071.
            Days = ((int)Value) & 0x1F;

            // Minutes and Hours go negative only when DTime precedes Start.
            if (DT.Minutes < 0)
                M = DT.Minutes + 60;
            else
                M = DT.Minutes;

            if (DT.Hours < 0)
                H = DT.Hours + 24;
            else
                H = DT.Hours;

            // For 40 days 5 h 37 min: Days = 8, Value2 = 37/15 + 20 = 22, slot = 8*96 + 22 = 790.
            long Value2 = M / 15 + (H * 4);
            long Value3 = Days * 96 + Value2;
            return (int)Value3;
        }
        public static DateTime GetQuarozaDateFromSlot(int slot)
        {
            int D;
            int day, minutes;
            D = GetQuarozaSlot();
            
            // day counts slots, wrapped into the 3072-slot ring. From slot 790 at minute 37, slot
            // 788 gives 7 + 2*15 = 37 minutes back, the start of slot 788.
            day = D - slot;
            if (day < 0)
                day += (96 * 32);

            minutes = DateTime.Now.Minute % 15;

            DateTime Returning = DateTime.Now.AddMinutes(-(minutes + (day*15)));
            
            return Returning;


        }
        public static int GetNorvizoSlot()
        {
            DateTime T = DateTime.Now;
            return GetNorvizoSlotFromDate(T.AddMinutes(1));
        }
        public static int GetNorvizoSlotFromDate(DateTime DTime)
        {

            int Days;
            DateTime Start;
            long Value, H, M;

            Start = new DateTime(2010, 1, 1, 0, 1, 0);
            DateTime Test = DTime;

            TimeSpan DT;

            DT = Test - Start;
            Value = (long)(DT.TotalDays);
            Days = ((int)Value) & 0x1F;

            if (DT.Minutes < 0)
                M = DT.Minutes + 60;
            else
                M = DT.Minutes;

            if (DT.Hours < 0)
                H = DT.Hours + 24;
            else
                H = DT.Hours;

            // Three slots per hour, 72 per day: 37/20 + 15 = 16, so 40 days 5 h 37 min gives 8*72
            // + 16 = 592.
            long Value2 = M / 20 + (H * 3);
            long Value3 = Days * 72 + Value2;
            return (int)Value3;
        }
        public static DateTime GetNorvizoDateFromSlot(int slot)
        {
            int D;
            int day, minutes;
            D = GetNorvizoSlot();

            day = D - slot;
            if (day < 0)
                day += (72 * 32);

            minutes = DateTime.Now.Minute % 20;

            DateTime Returning = DateTime.Now.AddMinutes(-(minutes + (day * 20)));

            return Returning;


        }
    }
}
