/*
 * Checks that each settings block carries a checksum that SetCRC sets, that an edit breaks and
 * that SetCRC then restores. It also checks that fields land at fixed offsets and keep only their
 * bit widths. ChecksumCycle runs that cycle through delegates, so blocks whose validity check has
 * a different name share it. The last part frees a block filled with 0xFF before creating an empty
 * one, to check that the constructors without arguments start from zeros.
 */
using System;
using System.Linq;
using Xunit;
using ZALNENO;

// Settings blocks with their checksums.
public unsafe class Settings
{
    // A block fresh from zeros with its CRC set is valid; an edit breaks it; SetCRC mends it.
    static void ChecksumCycle(Func<bool> valid, Action setCrc, Action edit)
    {
        setCrc();
        Assert.True(valid());
        // The edit has to change a stored byte, or valid() stays true and the next assertion
        // fails.
        edit();
        Assert.False(valid());
        setCrc();
        Assert.True(valid());
    }

    [Fact]
    public void SettingsBlocksKeepTheirChecksums()
    {
        using (var ms = new MainSettings(new byte[MainSettings.SizeOf()], 0))
        {
            ChecksumCycle(ms.CrcValid, ms.SetCRC, () => ms.AeratorAmpLimit[2].Mid = 1025);
            // Mid is 10 bits wide: 1025 is stored as 1 and leaves Low and High alone.
            Assert.Equal(1u, ms.AeratorAmpLimit[2].Mid);
            // Low, Mid and High share one 32-bit word at offset 16, as bits 0–9, 10–19 and 20–29.
            ms.AeratorAmpLimit[2].Low = 0x3FF;
            ms.AeratorAmpLimit[2].High = 0x3FF;
            Assert.Equal(1u, ms.AeratorAmpLimit[2].Mid);
            // Reset is stored at byte 89.
            ms.Prior24DO.Reset = 200;
            byte[] bytes = ms.ArrayFromStruct();
            Assert.Equal(0x3FF | 1 << 10 | 0x3FF << 20, BitConverter.ToInt32(bytes, 16));
            Assert.Equal(200, bytes[89]);
        }

        using (var sp = new SetPoints(new byte[176], 0))
        {
            // Aerator n's periods start at 12 + 12n, with two bytes per period, so period 3's OFF
            // is at +7.
            ChecksumCycle(sp.CrcValid, sp.SetCRC, () => sp.Aerator[11].Period[3].OFF = 9);
            // Byte 169 reads 72, which is 200 (0xC8) with its top bit dropped.
            sp.Dampen[1].MaxRise = 200;
            sp.Tractor[2].ON = 7;
            byte[] bytes = sp.ArrayFromStruct();
            Assert.Equal(9, bytes[12 + 11 * 12 + 7]);
            Assert.Equal(72, bytes[169]);
            Assert.Equal(7, bytes[166]);
            sp.Dispose();
        }

        using (var lim = new Limits(new byte[34], 0))
        {
            // The limit is kept as a full 16-bit value at offset 10.
            ChecksumCycle(lim.LimitsReady, lim.SetCRC, () => lim.CableProbe[1].Limit = 0xBEEF);
            Assert.Equal(0xBEEF, BitConverter.ToUInt16(lim.ArrayFromStruct(), 10));
        }

        using (var pac = new PickAndChoose(new byte[72], 0))
        {
            ChecksumCycle(pac.LimitsReady, pac.SetCRC, () => pac.IntLowDO[1].Reset = 300);
            // Reset keeps eight bits: 300 reads as 44.
            Assert.Equal(44u, pac.IntLowDO[1].Reset);
            // Bit 15 of 0x9000 is dropped, leaving 0x1000, and Enabled is stored apart from Time.
            pac.Period[3].Time = 0x9000;
            pac.Period[3].Enabled = true;
            pac.Dampen[2].Enabled = true;
            // Setting one write flag leaves its neighbour clear.
            pac.Write_Cable_temp_limit = true;
            Assert.False(pac.Write_Buoy_service_limit);
            Assert.Equal(0x1000, pac.Period[3].Time);
            Assert.True(pac.Period[3].Enabled);
            Assert.Equal(2, pac.PACS->Rigging);
        }

        using (var pic = new PicSettings(new byte[220], 0))
        {
            // With no field set, the edit flips one bit of byte 100 through a copy of the bytes
            // and loads them back.
            ChecksumCycle(pic.CrcValid, pic.SetCRC, () => { var b = pic.ArrayFromStruct(); b[100] ^= 1; pic.FillFromArray(b, 0); });
        }

        using (var tmr = new Timers(new byte[Timers.SizeOf()], 0))
        {
            // 1439 is 23:59 as minutes of the day. It lands at 7 × 12 + 8 + 2 = 94.
            ChecksumCycle(tmr.CrcValid, tmr.SetCRC, () => tmr.Timer[7].Time[2].EndMinute = 1439);
            // Daily2 for entry 11 is bit 3 of byte 107, and Daily1 is a separate bit.
            tmr.Daily2(11, true);
            tmr.Timer[1].Type = Timers.TimerTypes.SplitMult;
            Assert.True(tmr.Daily2(11));
            Assert.False(tmr.Daily1(11));
            byte[] bytes = tmr.ArrayFromStruct();
            Assert.Equal(1439, BitConverter.ToInt16(bytes, 7 * 12 + 8 + 2));
            Assert.Equal(0x08, bytes[96 + 11]);
            // SplitMult is stored as 5 in byte 25.
            Assert.Equal(5, bytes[12 + 13]);
        }

        // A new empty block is zeros, even in memory that a freed block of ones left behind.
        new PickAndChoose(Ones(72), 0).Dispose();
        using (var pac = new PickAndChoose()) Assert.Equal(new byte[72], pac.ArrayFromStruct());
        new Limits(Ones(34), 0).Dispose();
        using (var lim = new Limits()) Assert.Equal(new byte[34], lim.ArrayFromStruct());
        new SetPoints(Ones(176), 0).Dispose();
        using (var sp = new SetPoints()) Assert.Equal(new byte[176], sp.ArrayFromStruct());
        new MainSettings(Ones(MainSettings.SizeOf()), 0).Dispose();
        using (var ms = new MainSettings()) Assert.Equal(new byte[MainSettings.SizeOf()], ms.ArrayFromStruct());
        new PicSettings(Ones(220), 0).Dispose();
        using (var pic = new PicSettings()) Assert.Equal(new byte[220], pic.ArrayFromStruct());
        new Timers(Ones(Timers.SizeOf()), 0).Dispose();
        using (var tmr = new Timers()) Assert.Equal(new byte[Timers.SizeOf()], tmr.ArrayFromStruct());
    }

    static byte[] Ones(int n) => Enumerable.Repeat((byte)0xFF, n).ToArray();

    [Fact]
    public void SmallSettingsBlocks()
    {
        using (var ta = new TempAdjust())
        {
            // Two two-byte Temp values come first, then two RealTemp values.
            ta.FillFromArray(new byte[] { 1, 0, 2, 0, 3, 0, 4, 0 }, 0);
            Assert.Equal(2, ta.Temp[1].Value);
            Assert.Equal(4, ta.RealTemp[1].Value);
        }

        var br = new byte[16];
        // 0x09 in byte 12 sets pump 0's Sensor and Low flags and leaves Mid clear.
        br[12] = 0x09;
        using (var breaker = new Breaker(br, 0))
        {
            Assert.True(breaker.BuoyTestPump[0].Sensor);
            Assert.True(breaker.BuoyTestPump[0].Low);
            Assert.False(breaker.BuoyTestPump[0].Mid);
            breaker.Aerator[3].High = true;
            // Each aerator has its own byte, and High is bit 2, so aerator 3's byte reads 0x04.
            Assert.Equal(0x04, breaker.ArrayFromStruct()[3]);
            breaker.Dispose();
        }

        // Each aerator's record is 16 bytes. Hours is a full 32-bit value at +4, stored low byte
        // first, and Oil_year is at +9.
        using (var mt = new Maintenance(new byte[Maintenance.SizeOf()], 0))
        {
            mt.Aerator[2].Hours = 0x80000001;
            mt.Aerator[2].Oil_year = 24;
            Assert.Equal(0x80000001, mt.Aerator[2].Hours);
            byte[] bytes = mt.ArrayFromStruct();
            Assert.Equal(24, bytes[2 * 16 + 9]);
            Assert.Equal(1, bytes[2 * 16 + 4]);
        }
    }
}
