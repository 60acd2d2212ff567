/*
 * Drives a serial radio modem and a GPS receiver from one form. At startup the saved settings are
 * loaded into the controls, both ports are opened, and the NMEA parser starts reporting positions
 * into CurrentPosition. Bytes from the radio go one of two ways. While the spectrum flag is set
 * they pile up in SpectrumString and are drawn as bars. Otherwise the API decoder turns them into
 * packets, which are buffered either as Quaroza replies or, after a second decoding pass, as
 * Norvizo replies. The logging loop sends pings to up to four devices, takes matching replies from
 * those buffers, and writes averaged results to a CSV row that can be turned into KML. The buffers
 * are shared under PacketLock and the position under GpsLock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using gps.parser;
using System.IO.Ports;
using System.IO;
using System.Diagnostics;
using ZALNENO;
using System.Text;
using System.Threading;
using System.Drawing;
using static Ping_Utility.Packet;

namespace Ping_Utility
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds only the two serial port names. The device rows, count and delay are written to
        /// and read from the ini file directly through their controls.
        /// </summary>
        public class Config {
            public string XtendPort="";
            public string GpsPort="";

            public Config()
            {
            }
        }

        /// <summary>
        /// True when the Mono.Runtime type can be loaded, which is how the code tells it is running
        /// on Mono. It selects the ParityReplace, polling and xdg-open workarounds below.
        /// </summary>
        static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// The folder under common application data that holds PingUtility.ini. It ends with a
        /// separator, so SaveConfig and ParseConfig append the file name by plain concatenation.
        /// </summary>
        public static readonly string ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PingUtility\\");

        /// <summary>
        /// Replaced with an empty Config when the ini file cannot be read. The combo change
        /// handlers write the chosen port names back into it, and SaveConfig persists it on close.
        /// </summary>
        Config PingConfig;
        SerialPort GpsUart = new SerialPort();
        SerialPort XtendUart = new SerialPort();
        public Nmea parser = new Nmea();
        public MinimalNmeaPositionNotifier mn = new MinimalNmeaPositionNotifier();
        /// <summary>
        /// Guards against re-entry between ID_TextChanged and IDhex_TextChanged. Each of them
        /// writes the other box, and that write raises the other handler's TextChanged.
        /// </summary>
        bool Otherworking = false;
        /// <summary>
        /// The address last converted from the ID and IDhex boxes. PingButton_Click uses it, and so
        /// does the 2620 case of the logging loop when it builds its command.
        /// </summary>
        int digiID = 0;
        /// <summary>
        /// Used as a stack of up to 10 packets, with APIMessages as the count. Writers fill slot
        /// APIMessages, and GetQuarozaMessage takes back the most recent one first.
        /// </summary>
        API_RX[] APIBuffer = new API_RX[10];
        APIDecoder APIDecoder = new APIDecoder();
        Norvizo_RX[] NorvizoBuffer = new Norvizo_RX[10];
        NorvizoDecoder NorvizoDecoder1 = new NorvizoDecoder();
        String LogFileName = "";
        String SpectrumString = "";
        bool SpectrumAnalize = false;
        Object GpsLock = new Object();
        Object PacketLock = new Object();
        Object RSSIlock = new Object();
        /// <summary>
        /// Stays null until the GPS parser reports its first position, so SaveToLogFile checks for
        /// null under GpsLock.
        /// </summary>
        GpsPosition CurrentPosition;
        /// <summary>
        /// These five arrays line up by index, so element i belongs to device row i+1. This lets
        /// the logging code loop over the rows instead of naming each control.
        /// </summary>
        ComboBox[] ComboDev;
        TextBox[] ComboText;
        Label[] LabelDev;
        Label[] LabelRSSI;
        Label[] LabelTime;
        int APIMessages = 0;
        int NorvizoMessages = 0;

        /// <summary>
        /// Order matters here. InitializeComponent must run before the arrays are built and before
        /// ParseConfig writes into the controls. Setting SelectedItem raises SelectedIndexChanged
        /// when the saved name is in the port list, so ports may already be opened there. The
        /// OpenGps and OpenXtend calls below open them again either way, and each of them closes
        /// the port first.
        /// </summary>
        public Form1()
        {

            InitializeComponent();
            Text = "Ping Utility " + Application.ProductVersion;
            ComboDev = new ComboBox[] { comboDev1, comboDev2, comboDev3, comboDev4 };
            ComboText = new TextBox[] { textDev1, textDev2, textDev3, textDev4 };
            LabelDev = new Label[] { labelDev1, labelDev2, labelDev3, labelDev4 };
            LabelRSSI = new Label[] { labelRSSI1, labelRSSI2, labelRSSI3, labelRSSI4 };
            LabelTime = new Label[] { labeltime1, labeltime2, labeltime3, labeltime4 };
            comboPorts.Items.AddRange(SerialPort.GetPortNames());
            comboGps.Items.AddRange(SerialPort.GetPortNames());
            // If the ini file is missing or a line cannot be read, the exception lands here and
            // the port names fall back to empty. Any controls that ParseConfig had set before the
            // failure keep their values.
            try {
                PingConfig = ParseConfig();
                comboPorts.SelectedItem = PingConfig.XtendPort;
                comboGps.SelectedItem = PingConfig.GpsPort;
            } catch {
                PingConfig = new Config();
            }
            // The handler is attached before Init so that no position is missed. The parser is
            // started whether or not the GPS port opened, and it is only given a source stream on
            // success.
            mn.NewGspPosition += new MinimalNmeaPositionNotifier.NewGspPositionEventHandler(mn_NewGspPosition);
            mn.Init(parser);
            if (OpenGps()) {
                parser.Source = GpsUart.BaseStream;
            }
            parser.Start();
            if (OpenXtend()) {
                StartStop.Text = "Close";
            } else {
                StartStop.Text = "Open";
            }

            APIDecoder.PacketErrorEvent += new APIDecoder.PacketErrorHandler(APIDecoder_PacketErrorEvent);
            APIDecoder.NewPacketEvent += new APIDecoder.NewPacketHandler(APIDecoder_NewPacketEvent);
            NorvizoDecoder1.NewPacketEvent += new NorvizoDecoder.NewPacketHandler(NorvizoDecoder_NewPacketEvent);
            NorvizoDecoder1.PacketErrorEvent += new NorvizoDecoder.PacketErrorHandler(NorvizoDecoder_PacketErrorEvent);
        }
        /// <summary>
        /// Read without the lock, so the value is only a snapshot. The logging loop still takes the
        /// lock when it pops a message through GetQuarozaMessage or GetNorvizoMessage.
        /// </summary>
        public int NorvizoMessageCount {
            get {
                return NorvizoMessages;
            }
        }
        public int QuarozaMessageCount {
            get {
                return APIMessages;
            }
        }
        /// <summary>
        /// Pops the newest buffered Quaroza packet under PacketLock and clears its slot. When the
        /// buffer is empty it returns null, and the count is left unchanged.
        /// </summary>
        public API_RX GetQuarozaMessage {
            get {
                API_RX temp = null;
                lock (PacketLock) {
                    if (APIMessages > 0) {
                        APIMessages--;
                        temp = APIBuffer[APIMessages];
                        APIBuffer[APIMessages] = null;
                    }
                }
                return temp;
            }
        }
        /// <summary>
        /// Pops the newest Norvizo packet under PacketLock, in the same last-in first-out way as
        /// GetQuarozaMessage, and returns null when nothing is buffered.
        /// </summary>
        public Norvizo_RX GetNorvizoMessage {
            get {
                Norvizo_RX temp = null;
                lock (PacketLock) {
                    if (NorvizoMessages > 0) {
                        NorvizoMessages--;
                        temp = NorvizoBuffer[NorvizoMessages];
                        NorvizoBuffer[NorvizoMessages] = null;
                    }
                }
                return temp;
            }
        }
        /// <summary>
        /// Raised by the position notifier. The position is stored under GpsLock for SaveToLogFile
        /// before the display is updated.
        /// </summary>
        void mn_NewGspPosition(GpsPosition pos)
        {
            lock (GpsLock) {
                CurrentPosition = pos;
            }
            SetUpdateGps(pos);
        }
        /// <summary>
        /// When called off the UI thread it re-invokes itself through Invoke and waits for the UI
        /// thread. There it shows x and y to six decimals and the satellite count in the group box
        /// title.
        /// </summary>
        public void SetUpdateGps(GpsPosition pos)
        {
            if (InvokeRequired) {
                SetUpdateCallback d = new SetUpdateCallback(SetUpdateGps);
                Invoke(d, new object[] { pos });
            } else {
                groupBoxGps.Text = "Gps port " + pos.x.ToString("0.000000") + " " + pos.y.ToString("0.000000") + " Sats "+pos.satelites.ToString();
            }
        }

        /// <summary>
        /// Puts the newest line at the top of the radio log. Once there are more than 40 lines,
        /// only the first 40 are kept. For example, a 41st line pushes the oldest line off the
        /// bottom. Calls from other threads are marshalled through Invoke.
        /// </summary>
        public void PacketLog(string text)
        {
            if (InvokeRequired) {
                SetPacketCallback d = new SetPacketCallback(PacketLog);
                Invoke(d, new object[] { text });
            } else {
                RadioLog.Text = text + "\r\n" + RadioLog.Text;
                if (RadioLog.Lines.Length > 40) {
                    string[] temp = new string[40];
                    for (int i = 0; i < 40; i++) {
                        temp[i] = RadioLog.Lines[i];
                    }
                    RadioLog.Lines = temp;
                }
            }
        }
        /// <summary>
        /// Writes one key=value pair per line, each ending in CRLF. A combo with no selection is
        /// written with nothing after the "=". A write error is shown in a message box and is not
        /// rethrown, so closing the form still goes ahead.
        /// </summary>
        private void SaveConfig(Config cfg)
        {
            try {
                StringBuilder cfgText = new StringBuilder();
                cfgText.Append("XtendPort=" + cfg.XtendPort + "\r\n");
                cfgText.Append("GpsPort=" + cfg.GpsPort + "\r\n");
                cfgText.Append("comboDev1=" + comboDev1.SelectedItem + "\r\n");
                cfgText.Append("comboDev2=" + comboDev2.SelectedItem + "\r\n");
                cfgText.Append("comboDev3=" + comboDev3.SelectedItem + "\r\n");
                cfgText.Append("comboDev4=" + comboDev4.SelectedItem + "\r\n");
                cfgText.Append("textDev1=" + textDev1.Text + "\r\n");
                cfgText.Append("textDev2=" + textDev2.Text + "\r\n");
                cfgText.Append("textDev3=" + textDev3.Text + "\r\n");
                cfgText.Append("textDev4=" + textDev4.Text + "\r\n");
                cfgText.Append("LogCount=" + LogCount.Value.ToString() + "\r\n");
                cfgText.Append("Delay=" + Delay.Value.ToString() + "\r\n");
                if (!Directory.Exists(ConfigFilePath)) {
                    Directory.CreateDirectory(ConfigFilePath);
                }
                File.WriteAllText(ConfigFilePath + "PingUtility.ini", cfgText.ToString());
            } catch (Exception e) {
                MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// Reads the file written by SaveConfig. It splits on CRLF, then splits each line on "="
        /// and uses only the first two pieces. Unknown keys are ignored, including the empty key of
        /// the trailing line. A known key with no "=" throws, as does a count or delay outside its
        /// control's range, and the constructor catches that. Convert.ToDecimal uses the current
        /// culture, just as decimal.ToString did when the file was saved.
        /// </summary>
        private Config ParseConfig()
        {
            string cfgText = File.ReadAllText(ConfigFilePath + "PingUtility.ini");
            string[] cfgLines;
            string[] keyvalue;
            Config temp = new Config();
            cfgLines = cfgText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (String line in cfgLines) {
                keyvalue = line.Split(new String[] { "=" }, StringSplitOptions.None);
                switch (keyvalue[0]) {
                    case "XtendPort":
                        temp.XtendPort = keyvalue[1];
                        break;
                    case "GpsPort":
                        temp.GpsPort = keyvalue[1];
                        break;
                    case "comboDev1":
                        comboDev1.SelectedItem = keyvalue[1];
                        break;
                    case "comboDev2":
                        comboDev2.SelectedItem = keyvalue[1];
                        break;
                    case "comboDev3":
                        comboDev3.SelectedItem = keyvalue[1];
                        break;
                    case "comboDev4":
                        comboDev4.SelectedItem = keyvalue[1];
                        break;
                    case "textDev1":
                        textDev1.Text = keyvalue[1];
                        break;
                    case "textDev2":
                        textDev2.Text = keyvalue[1];
                        break;
                    case "textDev3":
                        textDev3.Text = keyvalue[1];
                        break;
                    case "textDev4":
                        textDev4.Text = keyvalue[1];
                        break;
                    case "LogCount":
                        LogCount.Value = Convert.ToDecimal(keyvalue[1]);
                        break;
                    case "Delay":
                        Delay.Value = Convert.ToDecimal(keyvalue[1]);
                        break;
                }
            }
            return temp;
        }

        /// <summary>
        /// Saves the port names and device rows every time the form closes, even when a port never
        /// opened.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveConfig(PingConfig);
        }

        /// <summary>
        /// Picking a port takes effect at once. The port is reopened and the button text is set to
        /// match, so StartStop_Click can read the port state from that text.
        /// </summary>
        private void comboPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            PingConfig.XtendPort = (String)comboPorts.SelectedItem;
            if (OpenXtend()) {
                StartStop.Text = "Close";
            } else {
                StartStop.Text = "Open";
            }
        }

        /// <summary>
        /// The parser is stopped, given the new stream and restarted only when the new port opens.
        /// On failure it keeps whatever source it had.
        /// </summary>
        private void comboGps_SelectedIndexChanged(object sender, EventArgs e)
        {
            PingConfig.GpsPort = (String)comboGps.SelectedItem;
            if (OpenGps()) {
                parser.Stop();
                parser.Source = GpsUart.BaseStream;
                parser.Start();
            }
        }
        /// <summary>
        /// Any open port is closed first so the same SerialPort object can be reconfigured. It is
        /// then set to 8 data bits, no parity, one stop bit at 4800 baud. There is a 300 ms pause
        /// between the close and the open, with UI messages pumped on both sides. Any failure,
        /// including an invalid port name, is shown with its details and returns false.
        /// </summary>
        private bool OpenGps()
        {
            try {
                if (GpsUart.IsOpen) {
                    GpsUart.Close();
                }

                GpsUart.PortName = PingConfig.GpsPort;
                GpsUart.DtrEnable = true;
                GpsUart.RtsEnable = true;
                GpsUart.DataBits = 8;
                GpsUart.Parity = Parity.None;
                GpsUart.StopBits = StopBits.One;
                // Mono's SerialPort does not implement ParityReplace; with no parity it has no use.
                if (!OnMono) {
                    GpsUart.ParityReplace = 0xFF;
                }
                GpsUart.Encoding = Encoding.Default;
                GpsUart.BaudRate = 4800;
                GpsUart.WriteTimeout = 10000;
                Application.DoEvents();
                Thread.Sleep(300);
                Application.DoEvents();
                GpsUart.Open();
                return true;
            } catch (Exception e) {
                MessageBox.Show("Unable to open gps communication port\r\n"+e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Uses the same close, configure and open sequence as OpenGps, but at 115200 baud, the
        /// rate named in the group box title.
        /// </summary>
        private bool OpenXtend()
        {
            try {
                if (XtendUart.IsOpen) {
                    XtendUart.Close();
                }

                XtendUart.PortName = PingConfig.XtendPort;
                XtendUart.DtrEnable = true;
                XtendUart.RtsEnable = true;
                XtendUart.DataBits = 8;
                XtendUart.Parity = Parity.None;
                XtendUart.StopBits = StopBits.One;
                // Mono's SerialPort does not implement ParityReplace; with no parity it has no use.
                if (!OnMono) {
                    XtendUart.ParityReplace = 0xFF;
                }
                XtendUart.Encoding = Encoding.Default;
                XtendUart.BaudRate = 115200;
                // The handler is removed before it is added so that opening again does not attach
                // it twice. Removing a handler that was never attached does nothing.
                XtendUart.DataReceived -= new SerialDataReceivedEventHandler(XtendUart_DataReceived);
                XtendUart.DataReceived += new SerialDataReceivedEventHandler(XtendUart_DataReceived);
                XtendUart.WriteTimeout = 10000;
                Application.DoEvents();
                Thread.Sleep(300);
                Application.DoEvents();
                XtendUart.Open();
                // Mono never raises DataReceived, so there a background loop hands on what arrives.
                if (OnMono) {
                    new Thread(PollXtend) { IsBackground = true }.Start(XtendUart);
                }
                return true;
            } catch {
                MessageBox.Show("Unable to open xtend communication port");
                return false;
            }
        }
        /// <summary>
        /// Errors from Close are shown in a message box and not rethrown. StartStop_Click has
        /// already changed the button text before this call.
        /// </summary>
        private void CloseXtend()
        {
            try {
                XtendUart.Close();
            } catch {
                MessageBox.Show("Unable to open xtend communication port");
                return;
            }        
        }
        /// <summary>
        /// Runs on its own background thread and checks for data every 5 ms. It calls the receive
        /// handler with null event arguments, which that handler never reads. The loop ends once
        /// the port reports it is closed.
        /// </summary>
        private void PollXtend(object port)
        {
            SerialPort uart = (SerialPort)port;
            try {
                while (uart.IsOpen) {
                    if (uart.BytesToRead > 0) {
                        XtendUart_DataReceived(uart, null);
                    } else {
                        Thread.Sleep(5);
                    }
                }
            } catch (Exception) {
                // The port was closed while it was being read.
            }
        }
        /// <summary>
        /// On .NET this runs on a serial-port worker thread, not the UI thread. ReadExisting may
        /// return part of a reply or part of a frame. In spectrum mode the pieces are collected in
        /// SpectrumString. Otherwise the API decoder assembles the frames.
        /// </summary>
        private void XtendUart_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            String temp = ((SerialPort)sender).ReadExisting();
            if (SpectrumAnalize) {
                SpectrumString += temp;
                // Once a full block of readings has arrived, the next block is requested before
                // drawing. SpectrumString still holds the current block until DrawSpectrum has used
                // it.
                if (SpectrumString.Length >= 150 && SpectrumAnalize) {
                    XtendUart.Write("atrm\r\n");
                    DrawSpectrum();
                    SpectrumString = "";
                }
            } else {
                APIDecoder.StreamInput(temp);
            }
        }
        /// <summary>
        /// Decoder errors are only written to the radio log. The decoder's state is not touched
        /// here.
        /// </summary>
        void APIDecoder_PacketErrorEvent(APIDecoder.PacketError Error)
        {
            PacketLog("API packet error");
        }
        void APIDecoder_NewPacketEvent(API_RX NewPacket)
        {
            String temp = " ";
            String temp2 = "";
            if (NewPacket.RFdataToString.Length > 12) {
                temp += NewPacket.RFdataToString.Remove(12);
            } else {
                temp += NewPacket.RFdataToString;
            }
            temp = temp.Replace('\0', '0');
            if (NewPacket.RFdataToString.Length > 12) {
                for (int j = 4; j < 12; j++) {
                    temp2 += " 0x" + NewPacket.RFdata[j].ToString("X2");
                }
            }

            // Every decoded API packet is logged with its source, RSSI and payload length before
            // it is classified.
            String rssi = " A<- " + NewPacket.SourceID + " RSSI " + NewPacket.RSSI.ToString() + " Length " + NewPacket.RFdata.Length.ToString();
            PacketLog(rssi);
            // Packets recognised as Quaroza are buffered for the logger. Everything else is
            // treated as a Norvizo frame carried inside the API frame, and the API RSSI is handed to
            // the Norvizo decoder along with it.
            if (IsQuarozaPacket(NewPacket)) {
                lock (PacketLock) {
                    // At most 10 packets wait for the logger. Any more are dropped silently until
                    // GetQuarozaMessage frees a slot.
                    if (APIMessages < 10) {
                        APIBuffer[APIMessages] = NewPacket;
                        APIMessages++;
                    }
                }
            } else {
                NorvizoDecoder1.APIRSSI = NewPacket.RSSI;
                NorvizoDecoder1.StreamInput(NewPacket.RFdata);
            }
        }
        /// <summary>
        /// Buffers up to 10 Norvizo packets under the same lock and the same drop rule as the
        /// Quaroza buffer. The log line is written even when a packet was dropped.
        /// </summary>
        void NorvizoDecoder_NewPacketEvent(Norvizo_RX NewPacket)
        {
            lock (PacketLock) {
                if (NorvizoMessages < 10) {
                    NorvizoBuffer[NorvizoMessages] = NewPacket;
                    NorvizoMessages++;
                }
            }
            PacketLog(" R<- " + NewPacket.InstrumentAddress.ToString() + " Length " + NewPacket.Data.Length.ToString());
        }
        void QuarozaDecoder_PacketErrorEvent(QuarozaDecoder.PacketError Error)
        {
            PacketLog("Legacy style API packet error");
        }
        void NorvizoDecoder_PacketErrorEvent(NorvizoDecoder.PacketError Error)
        {
            PacketLog("Unknown packet error");
        }
        /// <summary>
        /// A payload counts as Quaroza when its length equals the size of ZALNENO.Log, the size of
        /// ZALNENO.AmpLog, or 256. Otherwise it counts when its first byte is 'B', 'L', 'S' or 'r',
        /// or its second byte is 'a' or 'e'. For example, a 20-byte payload that starts with "La"
        /// returns true on its first byte, while one that starts with "xa" returns true on its
        /// second.
        /// </summary>
        private bool IsQuarozaPacket(API_RX PacketInfo)
        {
            // A single-byte payload is never Quaroza. This test also comes before the byte checks
            // below, which read index 1.
            if (PacketInfo.Length == 1) {
                return false;
            }
            if (PacketInfo.Length == ZALNENO.Log.SizeOf() || PacketInfo.Length == ZALNENO.AmpLog.SizeOf()) {
                return true;
            }
            if (PacketInfo.Length == 256) {
                return true;
            }
            if (PacketInfo.RFdata[0] == 'B' || PacketInfo.RFdata[0] == 'L' || PacketInfo.RFdata[0] == 'S' || PacketInfo.RFdata[1] == 'a' || PacketInfo.RFdata[1] == 'e' || PacketInfo.RFdata[0] == 'r') {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The button text doubles as the port state. If OpenXtend fails, the text stays "Open" so
        /// the next click tries again.
        /// </summary>
        private void StartStop_Click(object sender, EventArgs e)
        {
            if (StartStop.Text == "Close") {
                StartStop.Text = "Open";
                CloseXtend();
            } else {
                if (OpenXtend()) {
                    StartStop.Text = "Close";
                }
            }
        }

        /// <summary>
        /// Keeps the ID box in step with the hex box. In normal mode the number is written as three
        /// base-40 digits. Digits 0 to 9 become '0' to '9' by adding 48, and higher digits add 55.
        /// For example, 1F4 is 500, which splits into 0, 12 and 20 and gives "0CK", and the hex box
        /// is rewritten as "1F4". Digits of 36 and above come out as the characters after 'Z'.
        /// </summary>
        private void IDhex_TextChanged(object sender, EventArgs e)
        {
            if (Otherworking) {
                return;
            }
            // Assigning "0" raises this handler again before the guard is set, so the nested call
            // converts "0" first, and then this call converts it again.
            if (IDhex.Text == "") {
                IDhex.Text = "0";
            }
            Otherworking = true;
            if (!NorvizoPing.Checked) {
                try {
                    digiID = Convert.ToInt32(IDhex.Text, 16);
                    int ch0, ch1, ch2;
                    ch0 = digiID / (40 * 40);
                    ch1 = (digiID - ch0 * 40 * 40) / 40;
                    ch2 = digiID - (ch0 * 40 * 40) - (ch1 * 40);
                    if (ch0 > 9) ch0 = ch0 + 55;
                    else ch0 = ch0 + 48;
                    if (ch1 > 9) ch1 = ch1 + 55;
                    else ch1 = ch1 + 48;
                    if (ch2 > 9) ch2 = ch2 + 55;
                    else ch2 = ch2 + 48;
                    ID.Text = (Char)ch0 + "" + (Char)ch1 + "" + (Char)ch2;
                    IDhex.Text = digiID.ToString("X");
                } catch {
                    MessageBox.Show("Enter valid text");
                }
            } else {
                try {
                    // In Norvizo mode the number is read as decimal, even though the box is labelled
                    // Hex.
                    digiID = Convert.ToInt32(IDhex.Text);
                    IDhex.Text = digiID.ToString();
                } catch {
                    MessageBox.Show("Enter valid text");
                }
            }
            Otherworking = false;
        }

        /// <summary>
        /// The reverse of IDhex_TextChanged. In Norvizo mode the ID box is always blanked.
        /// Otherwise each character is uppercased, characters between '9' and 'A' clamp to '9' and
        /// those between 'Z' and 'a' clamp to 'Z', and then each character becomes a base-40 digit.
        /// For example, "0CK" gives digits 0, 12 and 20, so (0*40+12)*40+20 is 500, and the hex box
        /// shows "1F4".
        /// </summary>
        private void ID_TextChanged(object sender, EventArgs e)
        {
            if (Otherworking) {
                return;
            }
            if (NorvizoPing.Checked) {
                ID.Text = "";
                return;
            }

            if (ID.Text == "") {
                ID.Text = "0";
            }
            Otherworking = true;
            try {
                int i = 0;
                int strLen = ID.Text.Length;
                // Slots that are not filled stay at zero, so a short entry is padded on the right.
                // For example, "1" becomes (1*40+0)*40+0, which is 1600, or 0x640.
                Char[] dev = new Char[3];
                Char[] text = ID.Text.ToCharArray();
                for (; strLen > i; i++) {
                    if (text[i] >= 'a' && text[i] <= 'z') {
                        text[i] -= (char)32;
                    }
                    if (text[i] > 'Z' && text[i] < 'a') text[i] = 'Z';
                    if (text[i] > '9' && text[i] < 'A') text[i] = '9';
                    // A character below '0' gives a negative value, and Convert.ToChar throws on
                    // it. That is reported as invalid text.
                    if (text[i] < 'A') dev[i] = Convert.ToChar(text[i] - 48);
                    else dev[i] = Convert.ToChar(text[i] - 55);
                }
                digiID = ((((int)dev[0]) * 40) + (int)dev[1]) * 40 + (int)dev[2];
                IDhex.Text = digiID.ToString("X");
            } catch {
                MessageBox.Show("Enter valid text");
            }
            Otherworking = false;
        }

        /// <summary>
        /// Spectrum mode is ended first by sending atcn, the same string the spectrum Stop button
        /// sends. Clearing the flag also makes the receive handler pass bytes back to the API
        /// decoder, which is where ping replies are decoded.
        /// </summary>
        private void PingButton_Click(object sender, EventArgs e)
        {
            try {
                if (SpectrumAnalize) {
                    SpectrumAnalize = false;
                    XtendUart.Write("atcn\r\n");
                    buttonSpectrum.Text = "Start";
                }

                if (!NorvizoPing.Checked) {   //Quaroza API style
                    // In the Quaroza path, digiID is used both to build the diagnostic command and
                    // as the API destination.
                    ZALNENO.CMD send2610 = new ZALNENO.CMD(digiID, ZALNENO.CMD.Top._DIAG_, ZALNENO.CMD.cmd._Antenna_tx_rx_);
                    SendPacket(new API_TX(digiID, 0xFF00, send2610.CmdStr()));
                } else { //Norvizo ping
                    Norvizo_TX norvizo;
                    // The Super ext rep box chooses 0x11 instead of 0x1 as the second argument of
                    // the Norvizo frame. The address comes from digiID in either case.
                    if (SuperEx.Checked) {
                        norvizo = new Norvizo_TX(digiID, 0x11,0);
                    } else {
                        norvizo = new Norvizo_TX(digiID, 0x1,0);
                    }
                    SendPacket(norvizo);

                }
            } catch (Exception er) {
                MessageBox.Show(er.ToString());
            }
        }
        /// <summary>
        /// The log shows the payload decoded with the default encoding, with NUL bytes shown as '0'
        /// and the text cut to 30 characters. It then spins until at most one byte is still waiting
        /// in the output buffer, and writes the raw API frame.
        /// </summary>
        public void SendPacket(API_TX TXPacket)
        {
            String tmpString = Encoding.Default.GetString(TXPacket.Data);
            tmpString = tmpString.Replace('\0', '0');
            if (tmpString.Length > 30) {
                tmpString = tmpString.Remove(30);
            }
            PacketLog(" A-> " + TXPacket.DestinationID + " " + tmpString);
            // This wait spins on the calling thread, which is the UI thread for both the ping
            // button and the logging loop.
            do { } while (XtendUart.BytesToWrite > 1);
            XtendUart.Write(TXPacket.API, 0, TXPacket.APILength);

        }
        /// <summary>
        /// Logs the instrument address in hex. It then waits for the output buffer the same way as
        /// the API overload, and sends the Norvizo bytes wrapped in an API frame.
        /// </summary>
        public void SendPacket(Norvizo_TX TXPacket)
        {
            PacketLog(" R-> " + TXPacket.Destination_address.ToString("X"));
            do { } while (XtendUart.BytesToWrite > 1);
            API_TX txpacket;
            // In repeater mode every Norvizo frame goes to the fixed destination 0xFFF0, and the
            // instrument address travels only inside the Norvizo payload.
            if (!Repeater.Checked) {
                txpacket = new API_TX(TXPacket.Destination_address, 0x0000, TXPacket.NorvizoToArray);
            } else {
                txpacket = new API_TX(0xFFF0, 0x0000, TXPacket.NorvizoToArray);
            }
            XtendUart.Write(txpacket.API, 0, txpacket.APILength);
        }

        /// <summary>
        /// The name is kept only when the dialog returns OK, so cancelling leaves the previous file
        /// in place. SaveToLogFile appends to this file and never overwrites it.
        /// </summary>
        private void buttonSetLog_Click(object sender, EventArgs e)
        {
            SaveFileDialog logFile = new SaveFileDialog();
            logFile.Filter = "Csv Files (*.csv)|*.csv";
            DialogResult res = logFile.ShowDialog();
            if (res == DialogResult.OK) {
                LogFileName = logFile.FileName;
            }
        }
        /// <summary>
        /// Running totals for one device row over all repetitions. Count is the number of pings
        /// sent, Success the number of matching replies, and RSSI and Time (in ms) are sums over
        /// those successes. SetUpdateDev and SaveToLogFile divide them into averages.
        /// </summary>
        public class TestInfo
        {
            public enum OutType { None, Loopback, _2620, Norvizo }
            public OutType Type;
            public string Name = "";
            public int Address;
            public int Count;
            public int RSSI;
            public int Success;
            public int Time;
        }
        /// <summary>
        /// Toggles the spectrum view. The flag is set before +++ is sent so that the modem's reply
        /// lands in SpectrumString and not in the API decoder. The thread then waits for "OK",
        /// checking up to 51 times at 100 ms intervals, which is about 5.1 s. The receive handler
        /// fills the string from another thread while this one sleeps. After that the first atrm
        /// request goes out, and the receive handler sends each later one.
        /// </summary>
        private void buttonSpectrum_Click(object sender, EventArgs e)
        {
            if (SpectrumAnalize) {
                SpectrumAnalize = false;
                XtendUart.Write("atcn\r\n");
                buttonSpectrum.Text = "Start";
            } else {
                if (!XtendUart.IsOpen) {
                    MessageBox.Show("Please open port first");
                    return;
                }
                buttonSpectrum.Text = "Stop";
                SpectrumAnalize = true;
                // Waits one second before sending +++. Nothing is written to the port during that
                // time.
                Thread.Sleep(1000);
                XtendUart.Write("+++");
                int i;
                for (i = 0; i <= 50; i++) {
                    if (SpectrumString.Contains("OK")) {
                        break;
                    }
                    Thread.Sleep(100);
                }
                // The loop only gets past 50 when "OK" never appeared. In that case the flag is
                // cleared and the radio goes back to normal packet handling.
                if (i > 50) {
                    SpectrumAnalize = false;
                    buttonSpectrum.Text = "Start";
                    MessageBox.Show("Couldn't start analyzer");
                    return;
                }
                SpectrumString = "";
                XtendUart.Write("atrm\r\n");
            }
        }
        /// <summary>
        /// Clears a 560 by 170 pixel area and expects exactly 51 pieces when the block is split on
        /// carriage returns. Each of the first 50 pieces is parsed as hex, 40 is subtracted, and
        /// the result is scaled by 2.4 to give a top offset. For example, 0x5A is 90, which gives
        /// 50 and then 120, so the bar runs from y=135 with a height of 49. Higher readings
        /// therefore draw shorter bars. A piece that fails to parse leaves its column empty.
        /// </summary>
        private void DrawSpectrum()
        {
            SolidBrush background = new SolidBrush(SystemColors.Control);
            System.Drawing.Graphics temp = groupBoxSpectrum.CreateGraphics();
            temp.FillRectangle(background, new Rectangle(15, 15, 560, 170));
            String[] dbValue = SpectrumString.Split('\r');
            if (dbValue.Length != 51) {
                background.Dispose();
                temp.Dispose();
                return;
            }
            background.Dispose();
            background = new SolidBrush(Color.Black);
            for (int i = 0; i < 50; i++) {
                try {
                    int dbcol = Convert.ToInt16(dbValue[i], 16);
                    dbcol = dbcol - 40;
                    int val = dbcol * 24 / 10;
                    temp.FillRectangle(background, new Rectangle(20 + i * 11, 15 + val, 10, 169 - val));
                } catch {
                }
            }
            background.Dispose();
            temp.Dispose();
        }

        /// <summary>
        /// Runs the whole test on the UI thread. It first checks the port and the location name,
        /// and the name is needed only when a log file is set. It then builds one TestInfo per row
        /// and sends each ping in turn. A UI refresh follows every repetition, and one CSV row is
        /// written at the end.
        /// </summary>
        private void buttonStartLog_Click(object sender, EventArgs e)
        {
            if (!XtendUart.IsOpen) {
                MessageBox.Show("Please open port first");
                return;
            }
            if (SpectrumAnalize) {
                SpectrumAnalize = false;
                XtendUart.Write("atcn\r\n");
                buttonSpectrum.Text = "Start";
            }

            if(textLocName.Text == "" && LogFileName !="") {
                MessageBox.Show("Please enter location name");
                return;
            }
            TestInfo[] Track = new TestInfo[4];
            for (int i = 0; i < 4; i++) {
                Track[i] = new TestInfo();
                Track[i].Name = ComboText[i].Text;
                // A row with no selection matches no case and keeps the default type, None. For
                // Loopback and 2620 rows, a ConvTo3 result of zero makes the text be tried again
                // as hex. Norvizo rows are read as decimal.
                switch ((string)ComboDev[i].SelectedItem) {
                    case "None":
                        Track[i].Type = TestInfo.OutType.None;
                        break;
                    case "Loopback":
                        Track[i].Type = TestInfo.OutType.Loopback;
                        Track[i].Address = UTLS.ConvTo3(ComboText[i].Text);
                        if (Track[i].Address == 0) {
                            try {
                                Track[i].Address = Convert.ToInt32(ComboText[i].Text, 16);
                            } catch {
                                MessageBox.Show("Unable to convert device address " + (i + 1));
                                return;
                            }
                        }
                        break;
                    case "2620":
                        Track[i].Type = TestInfo.OutType._2620;
                        Track[i].Address = UTLS.ConvTo3(ComboText[i].Text);
                        if (Track[i].Address == 0) {
                            try {
                                Track[i].Address = Convert.ToInt32(ComboText[i].Text, 16);
                            } catch {
                                MessageBox.Show("Unable to convert device " + (i + 1) + " address");
                                return;
                            }
                        }
                        break;
                    case "Norvizo":
                        Track[i].Type = TestInfo.OutType.Norvizo;
                        try {
                            Track[i].Address = Convert.ToInt32(ComboText[i].Text, 10);
                        } catch {
                            MessageBox.Show("Unable to convert device " + (i + 1) + " address");
                            return;
                        }
                        break;
                }
            }
            for (int repetitions = 0; repetitions < LogCount.Value; repetitions++) {
                for (int next = 0; next < 4; next++) {
                    switch (Track[next].Type) {
                        case TestInfo.OutType.None:
                            break;
                        case TestInfo.OutType.Loopback:
                            // Stale replies are popped and discarded before each ping, so only a
                            // reply that arrives after this send can count for this row.
                            while (QuarozaMessageCount > 0) {
                                API_RX dropped = GetQuarozaMessage;
                            }
                            SendPacket(new API_TX((ushort)Track[next].Address, 0xFF00, "Loopback packet to MY 0x" + Track[next].Address.ToString("X4")));
                            break;
                        case TestInfo.OutType._2620:
                            while (QuarozaMessageCount > 0) {
                                API_RX dropped = GetQuarozaMessage;
                            }
                            // The command is built from digiID, the address in the ping box, while
                            // the API destination is the row's own address.
                            ZALNENO.CMD send2610 = new ZALNENO.CMD(digiID, ZALNENO.CMD.Top._DIAG_, ZALNENO.CMD.cmd._Antenna_tx_rx_);
                            SendPacket(new API_TX(Track[next].Address, 0xFF00, send2610.CmdStr()));
                            break;
                        case TestInfo.OutType.Norvizo:
                            while (NorvizoMessageCount > 0) {
                                Norvizo_RX dropped = GetNorvizoMessage;
                            }
                            Norvizo_TX norvizo;
                            if (SuperEx.Checked) {
                                norvizo = new Norvizo_TX(Track[next].Address, 0x11,0);
                            } else {
                                norvizo = new Norvizo_TX(Track[next].Address, 0x1,0);
                            }
                            SendPacket(norvizo);
                            break;
                    }
                    DateTime pingStart = DateTime.Now;
                    // Count is incremented for every row, including None rows. Those rows are
                    // never shown or logged, so their count has no effect.
                    Track[next].Count++;
                    // Polls every millisecond until Delay seconds have passed, pumping UI messages
                    // so the receive and display paths keep running. Each popped reply from
                    // another address is discarded. The first reply from the row's address adds to
                    // Success, RSSI and Time, and ends the wait.
                    while (Track[next].Type != TestInfo.OutType.None && (DateTime.Now - pingStart).TotalMilliseconds < (int)(Delay.Value * 1000)) {
                        if (Track[next].Type == TestInfo.OutType.Loopback || Track[next].Type == TestInfo.OutType._2620) {
                            if (QuarozaMessageCount > 0) {
                                API_RX packet = GetQuarozaMessage;
                                if (packet.Source_address == Track[next].Address) {
                                    Track[next].Success++;
                                    Track[next].RSSI += Convert.ToInt32(packet.RSSI);
                                    Track[next].Time += (int)(DateTime.Now - pingStart).TotalMilliseconds;
                                    break;
                                }
                            }
                        } else if (Track[next].Type == TestInfo.OutType.Norvizo) {
                            if (NorvizoMessageCount > 0) {
                                Norvizo_RX packet = GetNorvizoMessage;
                                if (packet.InstrumentAddress == Track[next].Address) {
                                    Track[next].Success++;
                                    Track[next].RSSI += packet.RSSI;
                                    Track[next].Time += (int)(DateTime.Now - pingStart).TotalMilliseconds;
                                    break;
                                }
                            }
                        }
                        Thread.Sleep(1);
                        Application.DoEvents();
                    }
                    // Pads the rest of the delay so that each row takes the full Delay whether or
                    // not it got a reply. For example, with a 0.5 s delay and a reply at 120 ms,
                    // Time gains 120 and the loop then waits about 380 ms more.
                    while (Track[next].Type != TestInfo.OutType.None && (DateTime.Now - pingStart).TotalMilliseconds < (int)(Delay.Value * 1000)) {
                        Thread.Sleep(10);
                        Application.DoEvents();
                    }
                }
                // Updated after every repetition, so the labels show running figures while the
                // test is still going.
                SetUpdateDev(Track);
            }
            SaveToLogFile(Track);
        }
        /// <summary>
        /// Appends one CSV line: x, y, the location name, and then three fields per device row
        /// (name, success percentage and average RSSI). A None row gets three empty fields. With
        /// the trailing comma a line splits into 16 fields, which buttonConvertLog_Click depends
        /// on. If there is no GPS fix, both coordinates are written as zero.
        /// </summary>
        private void SaveToLogFile(TestInfo[] Track)
        {
            if (LogFileName == "") {
                groupBox5.Text = "Location logging  Not logging, no file set";
                return;
            }
            try {
                StringBuilder text = new StringBuilder();
                lock (GpsLock) {
                    if (CurrentPosition != null) {
                        text.Append(CurrentPosition.x.ToString("0.000000") + "," + CurrentPosition.y.ToString("0.000000") + ",");
                    } else {
                        text.Append("0.000000,0.000000,");
                    }
                }
                text.Append(textLocName.Text + ",");
                for (int next = 0; next < 4; next++) {
                    TestInfo.OutType tmpType = Track[next].Type;
                    if (tmpType == TestInfo.OutType.None) {
                        text.Append(",,,");
                    } else {
                        int rssiAvg = 0;
                        if (Track[next].Success > 0) {
                            // Integer division truncates toward zero. For example, an RSSI sum of
                            // -151 over 3 successes is written as -50.
                            rssiAvg = Track[next].RSSI / Track[next].Success;
                        }
                        // The "0%" format multiplies by 100, so 3 successes out of 4 pings is
                        // written as 75%.
                        double Probability = (double)Track[next].Success / (double)Track[next].Count;
                        text.Append(Track[next].Name + "," + Probability.ToString("0%") + "," + rssiAvg.ToString() + ",");
                    }
                }
                text.Append("\r\n");
                File.AppendAllText(LogFileName, text.ToString());
                groupBox5.Text = "Location logging to " + LogFileName;
            } catch (Exception) {
                // Write errors only change the group box title. The test results stay on screen in
                // the labels.
                groupBox5.Text = "Location logging error to " + LogFileName;
            }
        }
        /// <summary>
        /// These delegate types let the UI update methods re-invoke themselves on the UI thread
        /// through Control.Invoke.
        /// </summary>
        private delegate void SetPacketCallback(string text);
        private delegate void SetUpdateCallback(GpsPosition pos);
        private delegate void SetUpdateDevices(TestInfo[] Track);
        /// <summary>
        /// Shows, for each active row, the success percentage, the average RSSI and the average
        /// reply time in seconds. For example, a Time total of 360 ms over 3 successes shows 0.120.
        /// Rows with no successes show 0% with zero averages, and None rows are blanked.
        /// </summary>
        public void SetUpdateDev(TestInfo[] Track)
        {
            if (InvokeRequired) {
                SetUpdateDevices d = new SetUpdateDevices(SetUpdateDev);
                Invoke(d, new object[] { Track });
            } else {
                for (int next = 0; next < 4; next++) {
                    TestInfo.OutType tmpType = Track[next].Type;
                    if (tmpType == TestInfo.OutType.None) {
                        LabelDev[next].Text = "";
                        LabelRSSI[next].Text = "";
                        LabelTime[next].Text = "";
                    } else {
                        int rssiAvg = 0;
                        double timeAvg = 0;
                        if (Track[next].Success > 0) {
                            timeAvg = (double)Track[next].Time / (double)Track[next].Success / 1000.0;
                            rssiAvg = Track[next].RSSI / Track[next].Success;
                        }
                        double Probability = (double)Track[next].Success / (double)Track[next].Count;
                        LabelDev[next].Text = Probability.ToString("0%");
                        LabelRSSI[next].Text = rssiAvg.ToString();
                        LabelTime[next].Text = timeAvg.ToString("0.000");
                    }
                }
            }
        }

        /// <summary>
        /// Writes a KML file next to the log, with the same name and a .kml extension. It is built
        /// from a header, one filled-in template per CSV line, and a footer. Column 0 replaces
        /// LONGITUDE and column 1 replaces LATITUDE. Each device whose name column is not empty
        /// adds its name, percentage and RSSI to the description. Nothing happens when no log file
        /// is set or the file does not exist.
        /// </summary>
        private void buttonConvertLog_Click(object sender, EventArgs e)
        {
            if (LogFileName == "" || !File.Exists(LogFileName)) {
                return;
            }
            String kmlFileName = Path.ChangeExtension(LogFileName, ".kml");
            String kmlHeader = Ping_Utility.Properties.Resources.GpsHeader;
            String kmlTemplate = Ping_Utility.Properties.Resources.GpsTemplate;
            String kmlFooter = Ping_Utility.Properties.Resources.GpsFooter;
            StringBuilder text = new StringBuilder();
            text.Append(kmlHeader);
            String temp = "";
            String description = "";
            String file = File.ReadAllText(LogFileName);
            string[] lines = file.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            String[] values;
            foreach (String line in lines) {
                values = line.Split(',');
                // Stops at the first line with fewer than 15 fields. This includes the empty line
                // after the final CRLF, and also any shorter line in the middle, which skips every
                // line after it.
                if (values.Length < 15) {
                    break;
                }
                temp = kmlTemplate;
                temp = temp.Replace("NameTemplate", values[2]);
                description = "";
                for (int i = 0; i < 4; i++) {
                    if (values[i * 3 + 3] != "") {
                        description = description + values[i * 3 + 3] + " " + values[i * 3 + 4] + " " + values[i * 3 + 5] + "<br/>";
                    }
                }
                temp = temp.Replace("DescriptionTemplate", description);
                temp = temp.Replace("LONGITUDE", values[0]);
                temp = temp.Replace("LATITUDE", values[1]);
                text.Append(temp);
            }
            text.Append(kmlFooter);
            File.WriteAllText(kmlFileName, text.ToString());
            // Opens the KML file with whatever application is associated with it.
            // Mono's shell execute cannot open a document, so there it goes through xdg-open.
            if (OnMono) {
                Process.Start("xdg-open", "\"" + kmlFileName + "\"");
            } else {
                Process.Start(kmlFileName);
            }
        }
    }
}
