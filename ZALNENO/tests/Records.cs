/*
 * Checks the records the PC side keeps, and the shared UTLS conversions they rely on. It covers
 * the 3072-slot computer log ring and the pond configuration and display records. It also covers
 * the bootloader packets cut from a firmware image, and the date, slot, ID and checksum
 * conversions. Each test builds a record, sets fields through its properties and checks them back
 * through the properties or the raw bytes.
 */
using System;
using Xunit;
using ZALNENO;

// PC-side records, firmware packets and the shared conversions.
public class Records
{
    [Fact]
    public void ComputerLogRingIsNewestFirstAndChecksSlotTimes()
    {
        using (var log = new ComputerLog())
        {
            // Orders the 3072 slots newest first, starting from the slot of one minute ago.
            log.SetQuarozaReadLog();
            int newest = UTLS.GetQuarozaSlotFromDate(DateTime.Now.AddMinutes(-1));
            Assert.Equal(newest, log.LogOrd[0].Pos);
            Assert.Equal(newest == 0 ? 3071 : newest - 1, log.LogOrd[1].Pos);
            // Walking back past slot 0 wraps to the end of the ring.
            Assert.Equal(3071, log.LogOrd[(newest + 1) % 3072].Pos);

            var slot = log.Log[100];
            // A zeroed 48-byte slot has no date, so it is not valid until its date matches the one
            // UTLS gives for its own slot number.
            slot.CopyIn = new byte[48];
            Assert.False(slot.QuarozaValid);
            slot.TimeDate = UTLS.GetQuarozaDateFromSlot(100);
            Assert.True(slot.QuarozaValid);
            slot.QuarozaValid = false;
            Assert.False(slot.QuarozaValid);

            // Amps keeps only the low bits, so 32768 + 291 reads as 291. ON sets bit 15, and
            // aerator 4's raw word at 4 + 2 × 4 becomes 0x8123.
            slot.Aerator[4].Amps = 32768 + 291;
            slot.Aerator[4].ON = true;
            slot.DO[1].Value = 87;
            slot.Celsius = true;
            Assert.Equal(291, slot.Aerator[4].Amps);
            Assert.Equal(0x8123, BitConverter.ToUInt16(slot.CopyOut, 4 + 8));
            // DO values are tenths: 87 reads as 8.7.
            Assert.Equal(8.7, slot.QuarozaInterface.DissolvedOxygen2);
        }
    }

    [Fact]
    public unsafe void PondConfigRecords()
    {
        using (var ponds = new PondConfig(3))
        {
            var p = ponds.Pond[2];
            p.ClearAll();
            p.Name = "North pond";
            // "A1B" packs to 16051, which is shown in hex as 0x3EB3.
            p.PondID = UTLS.ConvTo3("A1B");
            p.Enabled = true;
            Assert.Equal("A1B", p.Pond_ID);
            Assert.Equal("0x3EB3", p.Pond_ID_Hex);
            // With Norvizo9300 set, the same ID is shown as the decimal 16051.
            p.Norvizo9300 = true;
            Assert.Equal("16051", p.Pond_ID);

            // One pond record can be copied out and loaded into another index; here pond 2 goes
            // into pond 0. The name takes the first 10 bytes as ASCII.
            byte[] one = ponds.ArrayFromStructSingle(2);
            Assert.Equal("North pond", System.Text.Encoding.ASCII.GetString(one, 0, 10));
            ponds.FillFromArraySingle(one, 0);
            Assert.Equal("North pond", ponds.Pond[0].Name);
            Assert.True(ponds.Pond[0].Enabled);
            Assert.Throws<Exception>(() => ponds.FillFromArraySingle(new byte[423], 1));
            ponds.Dispose();
        }
    }

    [Fact]
    public void DisplayStateFollowsTheDescriptorTable()
    {
        using (var disp = new DispInfo(2))
        {
            var bits = disp.BitInfo;
            Assert.Equal(12, bits.Loc(Names.AeratorHigh));
            Assert.Equal(48, bits.Loc(Names.Power_is_off));
            Assert.Equal(64, bits.Loc(Names.AeratorMid));
            Assert.Equal(160, bits.Loc(Names.Maintenance));
            // One past the start of the Low_do group is its bit at offset 1.
            int lowDo = bits.Loc(Names.Low_do) + 1;
            Assert.Equal(Names.Low_do, bits.PositionName(lowDo));
            Assert.Equal(1, bits.OffsetOfBit(lowDo));
            Assert.Equal(ProblemType.LowDo, bits.Group(lowDo));
            Assert.Equal(ProblemType.LinePower, bits.Group(48));
            Assert.Equal(ProblemType.System, bits.Group(0));
            // Bit 0 belongs to Quaroza only, E1 to Norvizo only, and NoPolls to both.
            Assert.True(bits.QuarozaBit(0) && !bits.NorvizoBit(0));
            int e1 = bits.Loc(Names.E1);
            Assert.True(bits.NorvizoBit(e1) && !bits.QuarozaBit(e1));
            Assert.Equal(SystemTypeM.Norvizo, bits.SystemUse(e1));
            int noPolls = bits.Loc(Names.NoPolls);
            Assert.True(bits.NorvizoBit(noPolls) && bits.QuarozaBit(noPolls));
            Assert.Equal(ProblemType.NoPolls, bits.Group(noPolls));
            // The table has 192 bits, and bit 191 is not enabled.
            Assert.False(bits.Enabled(191));

            disp.Pond[0].ClearAll();
            var pond = disp.Pond[1];
            pond.ClearAll();
            Assert.False(pond.AL_Values.IsSet);
            // Setting one alarm bit marks an alarm on pond 1 only; pond 0 is left untouched.
            pond.AL_Values[lowDo] = true;
            Assert.True(pond.AL_Values.AlarmAlertExists);
            Assert.False(pond.AL_OK[lowDo]);
            Assert.False(disp.Pond[0].AL_Values[lowDo]);

            var when = new DateTime(2024, 2, 29, 6, 15, 0);
            // The overload that takes a date stores it, and the one-argument overload reads it
            // back.
            pond.AL_Time(191, when);
            Assert.Equal(when, pond.AL_Time(191));
            pond.Seine_Time = when;
            Assert.Equal(when, pond.Seine_Time);

            // Sixteen polls, half of them failures, give 87. That is 56 good polls out of 64,
            // 87.5%, rounded down.
            for (int i = 0; i < 16; i++) pond.SetPollStatus(i % 2 == 0);
            Assert.Equal(87, pond.PollPercent);
            // Sixty-four failures bring it to 0, so no older good poll is still counted.
            for (int i = 0; i < 64; i++) pond.SetPollStatus(false);
            Assert.Equal(0, pond.PollPercent);

            // After the two-byte header, aerator n's blow amps are at 36 + 2n and buoy n's cal
            // blow amps at 64 + 2n.
            var v = new byte[70];
            v[2 + 36 + 2 * 5] = 44;
            v[2 + 64 + 2] = 7;
            pond.FillBlowAmpsFromArray(v, 2);
            Assert.Equal(44, pond.AeratorBlowAmps(5));
            Assert.Equal(7, pond.CalBlowAmps(1));

            disp.set_NorvizoLow(1, 2, true);
            // The indexer and NorvizoLow are separate flags: setting [1,3] leaves NorvizoLow(1,3)
            // false.
            disp[1, 3] = true;
            Assert.True(disp.get_NorvizoLow(1, 2));
            Assert.False(disp.get_NorvizoLow(1, 3));
            Assert.True(disp[1, 3]);
            bits.Dispose(); bits.Dispose();
            disp.Dispose();
        }
    }

    [Fact]
    public void BootLoadPackets()
    {
        // The image is a 20-byte header followed by 4176-byte pages. The fill adds i / 4176, so
        // each page differs from the others.
        var image = new byte[BootLoad.Size_Of_File()];
        for (int i = 0; i < image.Length; i++) image[i] = (byte)(i * 7 + i / 4176);
        using (var boot = new BootLoad(image))
        {
            Assert.True(boot.FileIsLoaded());
            byte[] iv = boot.Set_IV_Command();
            Assert.Equal("BootI--\r", System.Text.Encoding.ASCII.GetString(iv, 0, 8));
            // The IV packet has an 8-byte lead, then the header bytes, so image byte 19 lands at
            // byte 27.
            Assert.Equal(image[19], iv[27]);
            byte[] page = boot.StartChainedPageBuild(3);
            Assert.Equal("BootFL-\r", System.Text.Encoding.ASCII.GetString(page, 0, 8));
            // A page packet has the same 8-byte lead, then the page itself, so page byte 79 lands
            // at 87.
            Assert.Equal(image[20 + 3 * 4176 + 79], page[87]);
            // The first 80 bytes of each page are followed by 16 chunks of 256 bytes, 4176 in all.
            // Chunk 15 of page 111 ends at 20 + 112 × 4176, which is the last byte of the image.
            byte[] frame = boot.BuildFlash(111, 15);
            Assert.Equal(image[20 + 111 * 4176 + 80 + 15 * 256], frame[0]);
            Assert.Equal(image[image.Length - 1], frame[255]);
        }
        // An image of the wrong length is refused.
        Assert.Throws<Exception>(() => new BootLoad(new byte[100]));
        using (var boot = new BootLoad())
        {
            Assert.False(boot.FileIsLoaded());
            boot.FillFromArray(image);
            Assert.True(boot.FileIsLoaded());
        }
    }

    [Fact]
    public unsafe void TimeSlotAndIdConversions()
    {
        // 2063 is the last year the six-bit year field holds.
        var when = new DateTime(2063, 12, 31, 23, 59, 59);
        DATETIME word;
        UTLS.TimeConversion(when, &word);
        Assert.Equal(when, UTLS.TimeConversion(word));
        // An unwritten or stale word is no date: it reads far in the past instead of throwing.
        word.Word = 0;
        // Month 0 is not a date either.
        Assert.True(UTLS.TimeConversion(word) < new DateTime(2000, 1, 1));
        word.Word = 2u << 22 | 30u << 17;       // 30 February
        Assert.True(UTLS.TimeConversion(word) < new DateTime(2000, 1, 1));

        var start = new DateTime(2010, 1, 1, 0, 1, 0);
        // Two days, three hours and forty minutes is 3100 minutes. This fits 15-minute Quaroza
        // slots (3100 / 15 = 206) and 20-minute Norvizo slots (3100 / 20 = 155).
        Assert.Equal(206, UTLS.GetQuarozaSlotFromDate(start.AddDays(2).AddHours(3).AddMinutes(40)));
        Assert.Equal(155, UTLS.GetNorvizoSlotFromDate(start.AddDays(2).AddHours(3).AddMinutes(40)));

        // Each ID is three base-40 digits, with 0–9 first and letters from A = 10. For "A1B", 10 ×
        // 1600 + 1 × 40 + 11 = 16051. "^^^" is the top code, 63999, and 64000 or more reads as
        // "???".
        Assert.Equal(16051, UTLS.ConvTo3("A1B"));
        Assert.Equal("A1B", UTLS.ConvFrom3(16051));
        Assert.Equal("^^^", UTLS.ConvFrom3(63999));
        Assert.Equal(63999, UTLS.ConvTo3("^^^"));
        Assert.Equal("???", UTLS.ConvFrom3(64000));
        // Text that is not a three-character ID gives 0, so a caller reads it as hex instead.
        Assert.Equal(0, UTLS.ConvTo3("3EB3"));
        Assert.Equal(0, UTLS.ConvTo3("A-B"));

        byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
        fixed (byte* p = check)
            Assert.Equal(0x29B1, UTLS.ComputeChecksum((sbyte*)p, 9));
    }
}
