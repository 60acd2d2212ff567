// Stand-in for the GPS receiver (NMEA 0183 at 4800 baud); not part of the product. It plays the
// receiver on a pseudo-terminal linked at the given port and writes one GGA sentence a second for
// the position on its command line (decimal degrees, west and south negative):
//   GpsStandIn.exe /dev/ttyUSB1 LATITUDE LONGITUDE [SATELLITES]
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace StandIns
{
    static class GpsStandIn
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: GpsStandIn.exe LINK LATITUDE LONGITUDE [SATELLITES]");
                return 2;
            }
            double latitude = double.Parse(args[1], CultureInfo.InvariantCulture);
            double longitude = double.Parse(args[2], CultureInfo.InvariantCulture);
            int satellites = args.Length > 3 ? int.Parse(args[3]) : 8;
            using (Pty port = new Pty(args[0]))
            {
                Console.WriteLine("GPS stand-in on " + args[0]);
                while (true)
                {
                    string body = "GPGGA," + DateTime.UtcNow.ToString("HHmmss.ff", CultureInfo.InvariantCulture) + "," +
                        Angle(latitude, 2) + "," + (latitude < 0 ? "S" : "N") + "," +
                        Angle(longitude, 3) + "," + (longitude < 0 ? "W" : "E") + ",1," +
                        satellites.ToString("00") + ",0.9,10.0,M,0.0,M,,";
                    int sum = 0;
                    foreach (char c in body) sum ^= c;
                    byte[] sentence = Encoding.ASCII.GetBytes("$" + body + "*" + sum.ToString("X2") + "\r\n");
                    // 4800 baud carries about 480 characters a second.
                    foreach (byte b in sentence)
                    {
                        port.Write(new[] { b });
                        Thread.Sleep(2);
                    }
                    Thread.Sleep(1000 - 2 * sentence.Length);
                }
            }
        }

        /// <summary>
        /// NMEA writes degrees then minutes: 48.1173 with two degree digits is "4807.0380".
        /// </summary>
        static string Angle(double value, int degreeDigits)
        {
            value = Math.Abs(value);
            int degrees = (int)value;
            double minutes = (value - degrees) * 60;
            return degrees.ToString(new string('0', degreeDigits)) + minutes.ToString("00.0000", CultureInfo.InvariantCulture);
        }
    }
}
