// Stand-in for the XTend radio modem (API mode, 115200 baud) and the field devices behind it; not
// part of the product. It plays the modem on a pseudo-terminal linked at the given port:
//   XtendStandIn.exe /dev/ttyUSB0 [--radio 3EB3,3EB4] [--norvizo 5,7]
// A radio address listed with --radio answers: a controller's antenna diagnostic command ("AER")
// gets the controller's reply, any other packet comes back as a remote radio's loopback does.
// A Norvizo instrument listed with --norvizo answers an "M" request, sent to its address or
// through the repeater address 0xFFF0, with an "R" report. Every other address stays silent.
// "+++" enters command mode: "atrm" returns a block of 50 readings, "atcn" goes back to API mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace StandIns
{
    static class XtendStandIn
    {
        static Pty Port;
        static HashSet<int> Radios = new HashSet<int>();
        static HashSet<int> Instruments = new HashSet<int>();
        static Random Noise = new Random();
        static bool CommandMode;
        static List<byte> Input = new List<byte>();

        static int Main(string[] args)
        {
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                foreach (string a in args[i + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (args[i] == "--radio") Radios.Add(Convert.ToInt32(a, 16));
                    if (args[i] == "--norvizo") Instruments.Add(Convert.ToInt32(a, 10));
                }
            }
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: XtendStandIn.exe LINK [--radio HEX,...] [--norvizo DEC,...]");
                return 2;
            }
            using (Port = new Pty(args[0]))
            {
                Console.WriteLine("XTend stand-in on " + args[0]);
                while (true)
                {
                    Input.AddRange(Port.Read());
                    if (CommandMode) Command(); else Api();
                }
            }
        }

        static void Api()
        {
            int plus = Encoding.ASCII.GetString(Input.ToArray()).IndexOf("+++");
            if (plus >= 0)
            {
                Input.Clear();
                CommandMode = true;
                Port.Write(Encoding.ASCII.GetBytes("OK\r"));
                return;
            }
            while (true)
            {
                int start = Input.IndexOf(0x7E);
                if (start < 0) { Input.Clear(); return; }
                Input.RemoveRange(0, start);
                if (Input.Count < 3) return;
                int length = Input[1] << 8 | Input[2];
                if (Input.Count < length + 4) return;
                byte[] frame = Input.GetRange(3, length + 1).ToArray();
                Input.RemoveRange(0, length + 4);
                // Sum of the bytes after the length, checksum included, is 0xFF in a good frame.
                if (frame.Sum(b => b) % 256 != 0xFF || frame[0] != 0x01 || length < 5) continue;
                int destination = frame[2] << 8 | frame[3];
                byte[] data = frame.Skip(5).Take(length - 5).ToArray();
                Deliver(destination, data);
            }
        }

        static void Deliver(int destination, byte[] data)
        {
            string text = Encoding.ASCII.GetString(data);
            if (text.StartsWith("M"))
            {
                Norvizo(destination, text);
            }
            else if (Radios.Contains(destination))
            {
                // The antenna diagnostic command: "AER", 'd', 130.
                if (data.Length == 8 && text.StartsWith("AER") && data[3] == 'd' && data[4] == 130)
                    Reply(destination, Encoding.ASCII.GetBytes("rx ok tx ok"));
                else
                    Reply(destination, data);
            }
        }

        /// <summary>
        /// "M", address, length, request type, four-digit checksum, all hex.
        /// </summary>
        static void Norvizo(int destination, string request)
        {
            if (request.Length != 11) return;
            int address, length, type, checksum;
            try
            {
                address = Convert.ToInt32(request.Substring(1, 2), 16);
                length = Convert.ToInt32(request.Substring(3, 2), 16);
                type = Convert.ToInt32(request.Substring(5, 2), 16);
                checksum = Convert.ToInt32(request.Substring(7, 4), 16);
            }
            catch (FormatException) { return; }
            if (checksum != address + length + type || length != 1) return;
            if (!Instruments.Contains(address) || (destination != address && destination != 0xFFF0)) return;
            int report = type == 0x11 ? 0x91 : type == 0x01 ? 0x81 : 0;
            if (report == 0) return;
            // Oxygen in tenths of mg/l and temperature in tenths of a degree.
            byte[] values = report == 0x91
                ? new byte[] { 0, (byte)Noise.Next(40, 90), 0, (byte)Noise.Next(180, 250), 1, 0 }
                : new byte[] { 0, (byte)Noise.Next(40, 90), 0, (byte)Noise.Next(180, 250) };
            StringBuilder r = new StringBuilder("R");
            int sum = address + values.Length + 1 + report;
            r.Append(address.ToString("X2")).Append((values.Length + 1).ToString("X2")).Append(report.ToString("X2"));
            foreach (byte v in values) { r.Append(v.ToString("X2")); sum += v; }
            r.Append(sum.ToString("X4"));
            Reply(destination, Encoding.ASCII.GetBytes(r.ToString()));
        }

        /// <summary>
        /// An API RX frame: 0x7E, length, 0x81, source, RSSI magnitude, option, data, checksum.
        /// </summary>
        static void Reply(int source, byte[] data)
        {
            Thread.Sleep(20);
            List<byte> body = new List<byte> { 0x81, (byte)(source >> 8), (byte)source, (byte)Noise.Next(45, 90), 0 };
            body.AddRange(data);
            List<byte> frame = new List<byte> { 0x7E, (byte)(body.Count >> 8), (byte)body.Count };
            frame.AddRange(body);
            frame.Add((byte)(0xFF - body.Sum(b => b) % 256));
            Port.Write(frame.ToArray());
        }

        static void Command()
        {
            string text = Encoding.ASCII.GetString(Input.ToArray());
            int end = text.IndexOf("\r\n");
            while (end >= 0)
            {
                string line = text.Substring(0, end).ToLowerInvariant();
                text = text.Substring(end + 2);
                if (line == "atcn")
                {
                    CommandMode = false;
                    Input = new List<byte>(Encoding.ASCII.GetBytes(text));
                    Api();
                    return;
                }
                if (line == "atrm")
                {
                    // One sweep: 50 channel levels, two hex digits each, every one ending in CR.
                    Thread.Sleep(100);
                    StringBuilder block = new StringBuilder();
                    for (int i = 0; i < 50; i++) block.Append(Noise.Next(0x3C, 0x64).ToString("X2")).Append('\r');
                    Port.Write(Encoding.ASCII.GetBytes(block.ToString()));
                }
                end = text.IndexOf("\r\n");
            }
            Input = new List<byte>(Encoding.ASCII.GetBytes(text));
        }
    }
}
