// Stand-in for the outside NMEA parser library gps.parser: only the members PingUtility calls,
// written from those callers. Nmea reads sentences from Source on its own thread;
// MinimalNmeaPositionNotifier turns GGA sentences into positions.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace gps.parser
{
    /// <summary>
    /// Reads NMEA 0183 sentences from Source on a background thread and hands each one whose
    /// checksum is good to the notifiers that were initialised with it.
    /// </summary>
    public class Nmea
    {
        public Stream Source;
        internal event Action<string> Sentence;
        private object running;

        /// <summary>
        /// Starts a reader on the current Source. Without a Source there is nothing to read.
        /// </summary>
        public void Start()
        {
            object token = running = new object();
            Stream source = Source;
            if (source == null) return;
            new Thread(() => Read(source, token)) { IsBackground = true, Name = "NMEA reader" }.Start();
        }

        public void Stop()
        {
            running = null;
        }

        private void Read(Stream source, object token)
        {
            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[256];
            // A read on a silent or closed port would otherwise never return and hold the
            // program open after its window closes; a timeout brings the loop round to its check.
            if (source.CanTimeout) source.ReadTimeout = 500;
            while (running == token)
            {
                int count;
                try { count = source.Read(buffer, 0, buffer.Length); }
                catch (TimeoutException) { continue; }
                catch (Exception) { return; }
                if (count <= 0) return;
                for (int i = 0; i < count && running == token; i++)
                {
                    char c = (char)buffer[i];
                    if (c == '\n' || c == '\r')
                    {
                        if (line.Length > 0 && Valid(line.ToString())) Sentence?.Invoke(line.ToString());
                        line.Clear();
                    }
                    else if (line.Length < 100)
                    {
                        line.Append(c);
                    }
                }
            }
        }

        /// <summary>
        /// A sentence is "$" body "*" two hex digits, the XOR of the body's characters.
        /// </summary>
        private static bool Valid(string s)
        {
            int star = s.LastIndexOf('*');
            if (!s.StartsWith("$") || star < 0 || star + 3 != s.Length) return false;
            int sum = 0;
            for (int i = 1; i < star; i++) sum ^= s[i];
            return s.Substring(star + 1).Equals(sum.ToString("X2"), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A fix: x is longitude and y latitude, in decimal degrees, west and south negative.
    /// </summary>
    public class GpsPosition
    {
        public double x;
        public double y;
        public int satelites;
    }

    /// <summary>
    /// Raises NewGspPosition for every GGA sentence that carries a fix.
    /// </summary>
    public class MinimalNmeaPositionNotifier
    {
        public delegate void NewGspPositionEventHandler(GpsPosition pos);
        public event NewGspPositionEventHandler NewGspPosition;

        public void Init(Nmea parser)
        {
            parser.Sentence += OnSentence;
        }

        private void OnSentence(string sentence)
        {
            // $xxGGA,time,lat,N/S,lon,E/W,quality,satellites,...
            string[] f = sentence.Substring(0, sentence.IndexOf('*')).Split(',');
            if (f.Length < 8 || !f[0].EndsWith("GGA") || f[6] == "" || f[6] == "0") return;
            GpsPosition pos = new GpsPosition();
            try
            {
                pos.y = Degrees(f[2], 2) * (f[3] == "S" ? -1 : 1);
                pos.x = Degrees(f[4], 3) * (f[5] == "W" ? -1 : 1);
                pos.satelites = int.Parse(f[7], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return;
            }
            NewGspPosition?.Invoke(pos);
        }

        /// <summary>
        /// NMEA angles are degrees then minutes: "4807.038" with two degree digits is 48 + 7.038/60.
        /// </summary>
        private static double Degrees(string value, int degreeDigits)
        {
            double degrees = double.Parse(value.Substring(0, degreeDigits), System.Globalization.CultureInfo.InvariantCulture);
            double minutes = double.Parse(value.Substring(degreeDigits), System.Globalization.CultureInfo.InvariantCulture);
            return degrees + minutes / 60;
        }
    }
}
