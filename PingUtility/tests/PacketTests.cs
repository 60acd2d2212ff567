/*
 * Tests the frame classes from Ping_Utility.Packet. API and Quaroza frames are built by API_TX and
 * fed back through their decoders as text. The Norvizo tests send ASCII text and check the decoded
 * packets and the order of reported errors. Each test collects packets and errors through the
 * decoders' events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using static Ping_Utility.Packet;

// The radio frames PingUtility builds and decodes.
public class PacketTests
{
    /// <summary>
    /// The decoders under test read strings, so bytes are turned into text first.
    /// </summary>
    static string Text(byte[] b) => Encoding.Default.GetString(b);

    // An API RX frame as the modem sends it: 0x7E, length, 0x81, source, RSSI, option, data, checksum.
    static byte[] RxFrame(int source, int rssi, byte[] data)
    {
        var body = new List<byte> { 0x81, (byte)(source >> 8), (byte)source, (byte)rssi, 0 };
        body.AddRange(data);
        var frame = new List<byte> { 0x7E, (byte)(body.Count >> 8), (byte)body.Count };
        frame.AddRange(body);
        // % binds tighter than -, so this is 0xFF - (sum % 256). With empty data, source 0x3EB4
        // and RSSI 0x40, the sum is 435, 435 % 256 = 179 and the checksum is 76 (0x4C).
        frame.Add((byte)(0xFF - body.Sum(b => b) % 256));
        return frame.ToArray();
    }

    [Fact]
    public void ApiFramesAreBuiltAndDecoded()
    {
        byte[] data = Encoding.ASCII.GetBytes("Loopback");
        var tx = new API_TX(0x3EB3, 0xFF00, data);
        byte[] api = tx.API;
        Assert.Equal(tx.APILength, api.Length);
        // The length 13 counts the 5 bytes after it (0x01, 0, 0x3E, 0xB3, 0x01) plus the 8 data
        // bytes; the destination comes high byte first.
        Assert.Equal(new byte[] { 0x7E, 0, 13, 0x01, 0, 0x3E, 0xB3, 0x01 }, api.Take(8).ToArray());
        // Every byte after the length, checksum included, must sum to 0xFF modulo 256.
        Assert.Equal(0xFF, api.Skip(3).Sum(b => b) % 256);
        Assert.Equal("A1B", tx.DestinationID);

        var decoder = new APIDecoder();
        var got = new List<API_RX>();
        var errors = new List<APIDecoder.PacketError>();
        decoder.NewPacketEvent += p => got.Add(p);
        decoder.PacketErrorEvent += e => errors.Add(e);
        // Leading bytes before the 0x7E start byte are skipped.
        decoder.StreamInput("noise" + Text(RxFrame(0x3EB3, 0x52, data)));
        Assert.Single(got);
        Assert.Equal(0x3EB3, got[0].Source_address);
        Assert.Equal("A1B", got[0].SourceID);
        // The RSSI byte 0x52 comes back negated.
        Assert.Equal(-0x52, got[0].RSSI);
        Assert.Equal(data, got[0].RFdata);

        byte[] bad = RxFrame(0x3EB3, 0x52, data);
        // Flips a bit in the third data byte, so the frame fails its checksum.
        bad[10] ^= 1;
        decoder.StreamInput(Text(bad));
        decoder.MaxApiLength = 8;
        // This frame's length of 13 exceeds the limit of 8, so it is refused for its length.
        decoder.StreamInput(Text(RxFrame(1, 1, data)));
        // Length 5 passes the limit, but 0x42 is not a frame type the decoder accepts, so it
        // reports an ID error.
        decoder.StreamInput(Text(new byte[] { 0x7E, 0, 5, 0x42 }));
        Assert.Equal(new[] { APIDecoder.PacketError.Checksum, APIDecoder.PacketError.ByteLength, APIDecoder.PacketError.ID }, errors.ToArray());
        // None of the three refused frames produced a packet.
        Assert.Single(got);
        // A frame with no data goes straight to its checksum, and the frame after it still decodes.
        decoder.StreamInput(Text(RxFrame(0x3EB4, 0x40, new byte[0])) + Text(RxFrame(0x3EB5, 0x40, new byte[0])));
        Assert.Equal(3, got.Count);
        Assert.Empty(got[1].RFdata);
        Assert.Equal(0x3EB5, got[2].Source_address);
    }

    [Fact]
    public void QuarozaFramesCarryACrcTheDecoderChecks()
    {
        // The data holds 0x7E, the frame start byte, to show that the decoder is not thrown off by
        // it.
        var tx = new API_TX(0xFF00, 0x3EB3, new byte[] { 1, 2, 0x7E, 0xF0 });
        byte[] frame = tx.QuarozaAPI;
        Assert.Equal(tx.QuarozaAPILength, frame.Length);

        var decoder = new QuarozaDecoder();
        var got = new List<API_RX>();
        var errors = new List<QuarozaDecoder.PacketError>();
        decoder.NewPacketEvent += p => got.Add(p);
        decoder.PacketErrorEvent += e => errors.Add(e);
        decoder.StreamInput(Text(frame));
        Assert.Single(got);
        Assert.Equal(0x3EB3, got[0].Source_address);
        Assert.Equal(new byte[] { 1, 2, 0x7E, 0xF0 }, got[0].RFdata);

        // Corrupting one byte gives exactly one Checksum error and no new packet.
        frame[9] ^= 0x10;
        decoder.StreamInput(Text(frame));
        Assert.Single(got);
        Assert.Equal(QuarozaDecoder.PacketError.Checksum, Assert.Single(errors));
    }

    [Fact]
    public void NorvizoFramesAreDecodedAndFaultsReported()
    {
        // A report has the request's layout with 'R' in place of 'M': address, length, type, data, checksum.
        string request = new Norvizo_TX(5, 0x11, 0).NorvizoToString;
        // Address 05, length 01, type 11, then the 4-hex-digit sum 5 + 1 + 0x11 = 0x17, giving
        // "M0501110017".
        Assert.Equal("M050111" + (5 + 1 + 0x11).ToString("X4"), request);
        string report = "R" + new Norvizo_TX(5, new byte[] { 0x91, 0x00, 0x4B }, 0).NorvizoToString.Substring(1);

        var decoder = new NorvizoDecoder();
        var got = new List<Norvizo_RX>();
        var errors = new List<NorvizoDecoder.PacketError>();
        decoder.NewPacketEvent += p => got.Add(p);
        decoder.PacketErrorEvent += e => errors.Add(e);
        // The decoder copies this value into the RSSI of each packet it decodes.
        decoder.APIRSSI = -61;
        decoder.StreamInput(Encoding.ASCII.GetBytes(report));
        var rx = Assert.Single(got);
        Assert.Equal(5, rx.InstrumentAddress);
        // The first data byte, 0x91, becomes the message type, and the remaining bytes become
        // Data.
        Assert.Equal(Norvizo_RX.PacketType.Super_Extended_Data_Report, rx.Message_Type);
        Assert.Equal(-61, rx.RSSI);
        Assert.Equal(new byte[] { 0x00, 0x4B }, rx.Data);

        decoder.StreamInput(report.Substring(0, report.Length - 1) + "0");
        // The checksum is correct for these bytes, so the only fault left is address 0x97,
        // reported as an Address error.
        decoder.StreamInput("R9701810000" + (0x97 + 1 + 0x81).ToString("X4"));
        // An 'R' mid-frame starts over, and the frame after it still decodes.
        decoder.StreamInput("R0503" + report);
        // The three faults are reported in the order they were fed in.
        Assert.Equal(new[] { NorvizoDecoder.PacketError.Checksum, NorvizoDecoder.PacketError.Address, NorvizoDecoder.PacketError.OutOfSync }, errors.ToArray());
        Assert.Equal(2, got.Count);
    }
}
