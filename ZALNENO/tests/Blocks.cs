/*
 * Checks that command frames, live status blocks and controller log records read and write their
 * fields at fixed offsets and bit positions in byte arrays built by hand. Put16 and Put32 lay
 * little-endian values into those arrays, and Packed builds the 32-bit date word the blocks carry.
 * Each test then wraps the array in a block and checks its accessors. Most blocks are also checked
 * to throw on an array of the wrong length and to take repeated Dispose calls.
 */
using System;
using Xunit;
using ZALNENO;

// Commands, live status and controller logs, filled from bytes made here.
public class Blocks
{
    /// <summary>
    /// Low byte first: 512 becomes 0x00, 0x02. Only the low 16 bits of v are written.
    /// </summary>
    static void Put16(byte[] b, int at, int v) { b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); }
    /// <summary>
    /// Writes the four bytes of v low byte first, so the word reads back with BitConverter.ToUInt32
    /// on a little-endian host.
    /// </summary>
    static void Put32(byte[] b, int at, uint v) { for (int i = 0; i < 4; i++) b[at + i] = (byte)(v >> (8 * i)); }
    /// <summary>
    /// Year minus 2000 sits in bits 26 up, month in 22–25, day in 17–21, hour in 12–16, minute in
    /// 6–11 and second in 0–5. With six year bits the last year is 2063.
    /// </summary>
    internal static uint Packed(DateTime t) =>
        (uint)((t.Year - 2000) << 26 | t.Month << 22 | t.Day << 17 | t.Hour << 12 | t.Minute << 6 | t.Second);

    [Fact]
    public void CommandFrames()
    {
        // The frame is eight bytes: the four-letter lead, a command byte that is 103 for this
        // Status read, the two argument bytes and a closing zero.
        var read = new CMD(1, CMD.Top.NewRead, CMD.cmd.Status, (byte)0x12, (byte)0x34);
        Assert.Equal(new byte[] { (byte)'A', (byte)'E', (byte)'R', (byte)'r', 103, 0x12, 0x34, 0 }, read.CmdStr());
        // Maintenance On is sent as the letter 'M' followed by state 1.
        Assert.Equal(new byte[] { (byte)'M', 1 }, new ModeSet(ModeSet.Type.Maintenance, ModeSet.State.On).ToArray());
        // The number comes first, then the state code, which is 2 for Cal.
        Assert.Equal(new byte[] { 1, 2 }, new SetTest(1, SetTest.State.Cal).ToArray());

        var when = new DateTime(2015, 3, 7, 14, 30, 45);
        using (var ts = new TimeSet(new byte[4], 0))
        {
            ts.SetTime(when);
            // The expected bytes are the Packed layout written out by hand: 15 for 2015, then
            // month 3, day 7, 14:30:45.
            Assert.Equal(BitConverter.GetBytes(15u << 26 | 3 << 22 | 7 << 17 | 14 << 12 | 30 << 6 | 45), ts.ArrayFromStruct());
            Assert.Equal(when, ts.TimeDate());
        }
    }

    [Fact]
    public void LiveStatus()
    {
        // A status block is exactly 64 bytes. Error bits start at 0, alarm bits at 8, DO at 16,
        // the running mask at 24 and aerator amps at 26; the version is at 54, the mode letter at
        // 56, buoy states at 58, the remote state at 59 and the date word at 60.
        var b = new byte[64];
        b[0] = 0x01;                      // ERROR bit 0: aerator 0 mid alert
        b[8] = 0x08;                      // ALARM bit 3: aerator 3 low
        // DO(1) reads 77 from offset 18, so probe n is at 16 + 2n.
        Put16(b, 16, 512); Put16(b, 18, 77);
        // 0x0005 sets bits 0 and 2 and leaves bit 1 clear, so AeratorRunning(1) is false.
        Put16(b, 24, 0x0005);             // aerators 0 and 2 running
        // Aerator 4's amps go at 26 + 2 × 4 = 34.
        Put16(b, 26 + 2 * 4, 123);
        b[51] = 20; b[52] = 30;           // test amps of buoy 1, cal amps of buoy 0
        // 1234 is shown as "1.23.4".
        Put16(b, 54, 1234);
        // 'S' reads back as Seine mode, and 0xF0 reads back as the remote Error state.
        b[56] = (byte)'S'; b[58] = (byte)ZALNENO.Status.BuoyStates.Cal; b[59] = 0xF0;
        var when = new DateTime(2021, 6, 5, 4, 3, 2);
        Put32(b, 60, Packed(when));
        using (var s = new ZALNENO.Status(b, 0))
        {
            Assert.Equal(77, s.DO(1));
            Assert.True(s.AeratorRunning(2));
            Assert.False(s.AeratorRunning(1));
            Assert.Equal(123, s.AeratorAmps(4));
            // Test and cal amps are stored at half scale: byte 20 reads as 40 and byte 30 as 60.
            Assert.Equal(40, s.TestAmps(1));
            Assert.Equal(60, s.CalAmps(0));
            Assert.Equal("1.23.4", s.Version());
            Assert.Equal(ZALNENO.Status.ModeState.Seine, s.OperationMode());
            Assert.Equal(ZALNENO.Status.BuoyStates.Cal, s.BuoyState(1));
            Assert.Equal(ZALNENO.Status.RemoteStates.Error, s.RemoteState());
            Assert.Equal(when, s.TimeDate);
            Assert.True(s.Alarm.AeratorLow(3));
            Assert.False(s.Alarm.AeratorLow(2));
            Assert.True(s.Alert.AeratorMid(0));
            // A status of the wrong length is refused.
            Assert.Throws<Exception>(() => s.FillFromArray(new byte[63], 0));
            // A second Dispose, here at the end of using, frees nothing more.
            s.Dispose();
            s.Alarm.Dispose(); s.Alarm.Dispose();
            s.Alert.Dispose(); s.Alert.Dispose();
        }

        // An extended status block is exactly 96 bytes. WT(0) at offset 24 is signed, so 0xFFF1
        // reads as -15.
        var e = new byte[96];
        Put16(e, 24, unchecked((ushort)-15));
        // Aerator 3's word is at 28 + 6 = 34. Bit 14 is the running flag, bits 10–13 hold the
        // attachment field (0x5 here), and the low 10 bits hold 700 amps.
        Put16(e, 28 + 2 * 3, 1 << 14 | 0x5 << 10 | 700);
        Put16(e, 52 + 6, 0xFC00 | 300);   // buoy 1 test amps with high bits set
        // Buoy 1's state is two words further on, at 62.
        Put16(e, 52 + 6 + 4, (int)ExtStatus.BuoyStates.RunCal);
        e[66] = 0x04;
        using (var x = new ExtStatus(e, 0))
        {
            Assert.Equal(-15, x.WT(0));
            Assert.True(x.AeratorRunning(3));
            Assert.Equal(700, x.AeratorAmps(3));
            Assert.Equal(ExtStatus.AttachStates.Buoy2Circulate | ExtStatus.AttachStates.Buoy1, x.Attachments(3));
            // Only the low bits are kept as amps: 0xFC00 | 300 reads as 300.
            Assert.Equal(300, x.TestAmps(1));
            Assert.Equal(ExtStatus.BuoyStates.RunCal, x.BuoyState(1));
            Assert.Throws<Exception>(() => x.FillFromArray(new byte[95], 0));
            x.Dispose();
        }

        // Aerator n's amps are at 2 + 2n, the battery reading at 34, and buoy 1's test blow amps
        // at 62.
        var v = new byte[68];
        Put16(v, 2 + 2 * 5, 55); Put16(v, 34, 1300); Put16(v, 62, 9);
        using (var vd = new Vdata(v, 0))
        {
            Assert.Equal(55, vd.Amps(5));
            Assert.Equal(1300, vd.Battery());
            Assert.Equal(9, vd.TestBlowAmps(1));
        }

        var d = new byte[32];
        // DO[1] is at 16 and its WT at 18. Here WT is unsigned, so -2 reads back as 65534.
        Put16(d, 16, 85); Put16(d, 18, unchecked((ushort)-2));
        using (var di = new DOInfo())
        {
            di.FillFromArray(d);
            Assert.Equal(85, di.DO[1].DiO);
            Assert.Equal(65534, di.DO[1].WT);
            di.Dispose();
        }

        // The two bytes give error state E3 and per-index flags, with flag 0 set and flag 1 clear.
        using (var r = new R93Status(new byte[] { 0x30, 0x21 }, 0))
        {
            Assert.Equal(R93Status.ESTATE.E3, r.ErrorStatus);
            Assert.True(r[0]);
            Assert.False(r[1]);
        }

        var k = new byte[96];
        // The marker byte at 88 shows that all 96 bytes survive the round trip, not just the first
        // ones.
        k[8 * 11] = 42;
        using (var kwh = new KWH(k, 0)) Assert.Equal(k, kwh.ArrayFromStruct());
        // The record may follow a header in the reply.
        var reply = new byte[2 + 96];
        k.CopyTo(reply, 2);
        using (var kwh = new KWH(reply, 2)) Assert.Equal(k, kwh.ArrayFromStruct());
    }

    [Fact]
    public void ControllerLogs()
    {
        var when = new DateTime(2019, 11, 30, 23, 59, 58);
        // Records are 12 bytes each, 16 to a 192-byte block. The record at 12 in block 1 is
        // therefore record 17. It holds the date word, then a word with temp 0 in bits 21 up,
        // oxygen 0 in bits 12–20 and one aerator bit each below, then a word with temp 1 from bit
        // 9 and oxygen 1 in its low bits.
        var lb = new byte[192];
        Put32(lb, 12, Packed(when));
        Put32(lb, 16, 300u << 21 | 250u << 12 | 1u << 11);
        Put32(lb, 20, 280u << 9 | 190u);
        using (var log = new Log(32))
        {
            log.FillBlockFromArray(lb, 1);
            Assert.Equal(when, log.ReadTime(17));
            Assert.Equal(300, log.Temp(17, 0));
            Assert.Equal(250, log.Oxgyen(17, 0));
            Assert.Equal(280, log.Temp(17, 1));
            Assert.Equal(190, log.Oxgyen(17, 1));
            Assert.True(log.Aerator(17, 11));
            Assert.False(log.Aerator(17, 10));
            // A log of 32 records has only blocks 0 and 1, so block 2 is refused.
            Assert.Throws<Exception>(() => log.FillBlockFromArray(lb, 2));
        }

        // Record 1 starts at byte 20. It holds the date word, then one amps byte per aerator from
        // +4; buoy 1's test amps are at +17 and buoy 0's cal amps at +18.
        var ab = new byte[AmpLog.SizeOf()];
        Put32(ab, 20, Packed(when));
        ab[20 + 4 + 7] = 91; ab[20 + 17] = 12; ab[20 + 18] = 13;
        using (var amps = new AmpLog(16))
        {
            amps.FillBlockFromArray(ab, 0);
            Assert.Equal(when, amps.ReadTime(1));
            Assert.Equal(91, amps.AeratorAmps(1, 7));
            Assert.Equal(12, amps.TestAmps(1, 1));
            Assert.Equal(13, amps.CalAmps(1, 0));
            amps.Dispose();
        }

        var cb = new byte[CalLog.SizeOf()];
        // Record 1 starts at byte 12, with CaMv at +4 and CalcSolu at +10.
        Put16(cb, 12 + 4, 612); Put16(cb, 12 + 10, 77);
        using (var cal = new CalLog(16))
        {
            cal.FillBlockFromArray(cb, 0);
            Assert.Equal(612, cal.CaMv(1));
            Assert.Equal(77, cal.CalcSolu(1));
            cal.Dispose();
        }

        // The block follows a two-byte header and is loaded as block 1. The record 32 bytes into
        // it reads as entry 5, with its date word first and its text four bytes later.
        var sb = new byte[2 + SysLog.SizeOf()];
        Put32(sb, 2 + 32, Packed(when));
        System.Text.Encoding.ASCII.GetBytes("Power restored").CopyTo(sb, 2 + 36);
        using (var sys = new SysLog(8))
        {
            sys.FillBlockFromArray(sb, 2, 1);
            Assert.Equal("Power restored", sys.ReadLog(5));
            Assert.Equal(when, sys.ReadTime(5));
        }

        var bb = new byte[256];
        // The top two bits are the Mark and Last flags. The low bits hold the amps, 0x1234 here.
        // Millivolts for entry n sit at 128 + 2n.
        Put16(bb, 2 * 3, 1 << 15 | 1 << 14 | 0x1234);
        Put16(bb, 128 + 2 * 3, 812);
        using (var buoy = new BuoyLog(bb, 0))
        {
            Assert.Equal(0x1234, buoy.Amps(3));
            Assert.True(buoy.Mark(3));
            Assert.True(buoy.Last(3));
            Assert.Equal(812, buoy.MV(3));
        }

        // The date word is at 0, 64 two-byte slots start at 4, and the ring position is at 0x84.
        var rb = new byte[0x88];
        Put32(rb, 0, Packed(when));
        rb[0x84] = 2;                     // ring position: newest slot is 1
        // In a slot word, bit 14 is the valid flag, bits 12–13 hold the mark and the low bits hold
        // the amps. Slot 63 sets bit 15 instead of bit 14, so Valid(2) is false.
        Put16(rb, 4 + 2 * 1, 1 << 14 | 2 << 12 | 345);
        Put16(rb, 4 + 2 * 63, 2 << 14 | 99);
        using (var run = new AerRunLog())
        {
            run.CopyIn(rb);
            Assert.Equal(when, run.ReadTime());
            Assert.True(run.TimeValid());
            Assert.Equal(345, run.Amps(0));
            Assert.True(run.Valid(0));
            Assert.Equal(2, run.Mark(0));
            // Two back from slot 1 wraps round to slot 63.
            Assert.Equal(63, run.CalcLocation(2));
            Assert.Equal(99, run.Amps(2));
            Assert.False(run.Valid(2));
            run.Dispose();
        }

        var qb = new byte[24];
        // Entry 11's word is at 22. The value 0x0201 sets the Buoy1 and MinRun flags and leaves ER
        // clear.
        Put16(qb, 2 * 11, 0x0201);
        using (var arq = new ArqInfo(qb, 0))
        {
            Assert.True(arq.Buoy1(11));
            Assert.True(arq.MinRun(11));
            Assert.False(arq.ER(11));
        }
    }
}
