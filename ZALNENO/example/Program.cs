using System;
using ZALNENO;

// Builds a status block and a main settings block from bytes made here and prints what the
// library reads from them.
class Program
{
    static void Main()
    {
        byte[] status = new byte[64];
        status[8] = 0x08;                               // alarm bit 3: aerator 4 low amps
        BitConverter.GetBytes((ushort)65).CopyTo(status, 16);
        BitConverter.GetBytes((ushort)0x0005).CopyTo(status, 24);
        BitConverter.GetBytes((ushort)1234).CopyTo(status, 54);
        status[56] = (byte)'M';
        using (var s = new Status(status, 0))
        {
            Console.WriteLine("Firmware " + s.Version() + ", mode " + s.OperationMode());
            Console.WriteLine("DO buoy 1: " + s.DO(0) + ", aerator 1 running: " + s.AeratorRunning(0));
            Console.WriteLine("Aerator 4 low amps alarm: " + s.Alarm.AeratorLow(3));
        }

        using (var ms = new MainSettings(new byte[MainSettings.SizeOf()], 0))
        {
            ms.AeratorAmpLimit[0].High = 250;
            ms.SetCRC();
            Console.WriteLine("Main settings checksum valid: " + ms.CrcValid() + ", aerator 1 high limit " + ms.AeratorAmpLimit[0].High);
        }

        Console.WriteLine("ID A1B is 0x" + UTLS.ConvTo3("A1B").ToString("X") + ", 0x3EB3 is " + UTLS.ConvFrom3(0x3EB3));
    }
}
