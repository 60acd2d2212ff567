/*
 * Holds one command as an action, a sub-command code, a 16-bit memory location, a pond number and
 * a log length, and CmdStr turns the first three into an 8-byte frame. MemLoc is stored once, and
 * MemLoc1 and MemLoc2 read and write its high and low bytes. Each constructor resets every field
 * to Completed, None or 0 before setting its own arguments, so any field it does not take keeps
 * that default.
 */
namespace ZALNENO
{
    public class CMD
    {
        public Top Main;
        public cmd Sub;
        /// <summary>
        /// Pond and LogLength are never written into the CmdStr frame.
        /// </summary>
        public int Pond;
        public ushort MemLoc;
        /// <summary>
        /// High byte; the setter keeps the low byte, so MemLoc 0x1234 set to 0xAB becomes 0xAB34.
        /// </summary>
        public byte MemLoc1
        {
            get
            {
                return (byte)((MemLoc>>8) & 0xFF);
            }
            set
            {
                MemLoc = (ushort)(MemLoc & 0xFF);
                MemLoc = (ushort)(((uint)MemLoc) | (((uint)value) << 8));
            }
        }
        /// <summary>
        /// Low byte; setting 0xCD on 0x1234 keeps the high byte and gives 0x12CD.
        /// </summary>
        public byte MemLoc2
        {
            get
            {
                return (byte)(MemLoc & 0xFF);
            }
            set
            {
                MemLoc = (ushort)(MemLoc & 0xFF00);
                MemLoc = (ushort)(((uint)MemLoc) | value);
            }
        }
        public int LogLength;
        /// <summary>
        /// Every value, including the character codes, is below 256, so the byte cast in CmdStr
        /// keeps it whole.
        /// </summary>
        public enum Top { NewWrite='w',NewRead='r',NoReply=2,Error=1,Completed=0,_DIAG_='d'}
        public enum cmd { None=0,
        R93Status=1,R93Block=2,
        R93Relay=3,
        R93SetTest=4,
        R93SetCal=5,
        TempAdjust=95, SetMode=96, SetTest=97, LocalSet=98,
        MainSettings=99,
        SetPoints = 100,
        OldBuoyRunChart = 102,
        AmpLog = 106,
        Maintenance = 107,
        KWH = 108,        
        Vdata = 109,
        Breaker = 110,
        SysLog = 111,
        BuoyRunChart = 114,
        Ext_Status = 115,
        Cal_Log = 116,
        ARQ = 117,
        PickChoose = 118,
        GlobalLimits = 119,
        Status = 103,
        Time =104,
        Log=105,
        Timers=101,
        Alarm=112,
        Alert=113,
        AeratorLog = 128,
        SystemSettings = 129,
        _Antenna_tx_rx_ = 130,
        };

        /// <summary>
        /// Three fixed ASCII letters, the action, the sub-command, MemLoc high then low byte, and a
        /// closing zero; MemLoc 0x1234 gives 0x12 and 0x34 in bytes 5 and 6.
        /// </summary>
        public byte[] CmdStr()
        {
            byte[] t = null;

            t = new byte[8];
            t[0] = (byte)'A';
            t[1] = (byte)'E';
            t[2] = (byte)'R';
            t[3] = (byte)Main;
            t[4] = (byte)Sub;
            t[5] = MemLoc1;
            t[6] = MemLoc2;
            t[7] = 0;

            return t;
        }
        /// <summary>
        /// ME must not be null: reading ME.Main would throw.
        /// </summary>
        public CMD(CMD ME) {
            Main = Top.Completed;
            Sub = cmd.None;
            Pond = 0;
            MemLoc = 0;
            LogLength = 0;
            

            Main = ME.Main; Sub = ME.Sub; MemLoc =ME.MemLoc; Pond = ME.Pond; LogLength = ME.LogLength;
        }
        public CMD(int pond, Top main, cmd sub, byte mem1, byte mem2)
        {
            Main = Top.Completed;
            Sub = cmd.None;
            Pond = 0;
            MemLoc = 0;
            LogLength = 0;
            
            MemLoc1 = mem1;
            MemLoc2 = mem2;
            
            Pond = pond;
            Main = main;
            Sub = sub;
        }
        public CMD(int pond, Top main, cmd sub, ushort mem,int loglength)
        {
            Main = Top.Completed;
            Sub = cmd.None;
            Pond = 0;
            MemLoc = 0;
            LogLength = 0;
            
            MemLoc = mem;
            
            Pond = pond;
            Main = main;
            Sub = sub;
            LogLength = loglength;
        }
        public CMD(int pond, Top main, cmd sub)
        {
            Main = Top.Completed;
            Sub = cmd.None;
            Pond = 0;
            MemLoc = 0;
            LogLength = 0;
            Pond = pond;
            Main = main;
            Sub = sub;
        }
        public CMD()
        {
            Main = Top.Completed;
            Sub = cmd.None;
            Pond = 0;
            MemLoc = 0;
            LogLength = 0;
        }
    }
}
