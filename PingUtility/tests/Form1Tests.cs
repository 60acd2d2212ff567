/*
 * Drives Form1 through its private fields and click handlers, found by reflection, against two
 * helper processes serving the radio and GPS ports. StandIns starts those processes once for the
 * class and puts the settings file back when done. Each test writes the settings file and then
 * opens a new form. A UI timer closes and counts message boxes so that a handler that shows one
 * still returns. The tests run one at a time because they share the same ports and settings file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ping_Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The radio and GPS stand-ins on ptys, and the settings file put back afterwards.
/// </summary>
public class StandIns : IDisposable
{
    /// <summary>
    /// The helper processes create these paths as links, which is why the constructor waits for
    /// them to exist.
    /// </summary>
    public const string Radio = "/dev/ttyUSB90", Gps = "/dev/ttyUSB91";
    public static readonly string Ini = Form1.ConfigFilePath + "PingUtility.ini";
    readonly Process xtend, gps;
    /// <summary>
    /// The settings file's text from before the tests, or null when there was none, in which case
    /// Dispose deletes the file.
    /// </summary>
    readonly string saved;

    public StandIns()
    {
        // Links left by an earlier run may point at ptys that other programs hold now.
        File.Delete(Radio);
        File.Delete(Gps);
        // The helper programs' folder, five levels up from the test output directory.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        // The tests expect devices 3EB3 and 3EB4 and Norvizo address 5 to answer, and 3EB5 to log
        // 0%.
        xtend = Start(stubs + "/xtend/bin/Debug/net48/XtendStandIn.exe " + Radio + " --radio 3EB3,3EB4 --norvizo 5");
        // Latitude, longitude and satellite count; the form shows them longitude first, as in
        // "-88.039900 30.695400 Sats 7".
        gps = Start(stubs + "/gps/bin/Debug/net48/GpsStandIn.exe " + Gps + " 30.6954 -88.0399 7");
        // Waits at most 100 × 100 ms, which is 10 s, for both links, then goes on even if they are
        // still missing.
        for (int i = 0; i < 100 && !(File.Exists(Radio) && File.Exists(Gps)); i++) Thread.Sleep(100);
        saved = File.Exists(Ini) ? File.ReadAllText(Ini) : null;
        // No program that opens KML files is here; xdg-open hands the file to this one instead.
        Environment.SetEnvironmentVariable("BROWSER", "true");
    }

    /// <summary>
    /// Runs the helper executable under mono; UseShellExecute must be false to redirect output.
    /// </summary>
    static Process Start(string arguments) =>
        Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });

    public void Dispose()
    {
        xtend.Kill();
        gps.Kill();
        // Restores the earlier settings, so the tests leave the file as they found it.
        if (saved != null) File.WriteAllText(Ini, saved); else File.Delete(Ini);
    }
}

public class Form1Tests : IClassFixture<StandIns>, IDisposable
{
    /// <summary>
    /// Public is included so Field and Click work whether the member is private or not.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    Form1 form;
    /// <summary>
    /// A WinForms timer ticks on the UI thread, including inside the modal loop of a message box,
    /// so it can close a box shown from a handler called by Click.
    /// </summary>
    readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer { Interval = 100 };
    /// <summary>
    /// xUnit builds a new instance for each test, so the count starts at zero in each one.
    /// </summary>
    int dialogs;

    public Form1Tests(StandIns standIns)
    {
        // A message box would stop the test; each one is counted and closed.
        dialogCloser.Tick += (s, e) =>
        {
            // Matches by type name because the message box form is not a public type; ToList is
            // needed because closing a form changes OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
            {
                dialogs++;
                f.Close();
            }
        };
        dialogCloser.Start();
    }

    Form1 Open(string ini)
    {
        // Newlines become CRLF, the form the saved settings file uses, as the closing test
        // asserts.
        File.WriteAllText(StandIns.Ini, ini.Replace("\n", "\r\n"));
        form = new Form1();
        form.Show();
        // Gives the form's load code time to read the settings and open the ports.
        Pump(300);
        return form;
    }

    public void Dispose()
    {
        CloseForm();
        dialogCloser.Stop();
    }

    // The reader threads stop first and their last updates reach the window, then the ports
    // close, then the window: the next test opens the same ports.
    void CloseForm()
    {
        // Returns early when there is no form or the test has already closed it.
        if (form == null || form.IsDisposed) return;
        form.parser.Stop();
        Pump(300);
        Field<SerialPort>("XtendUart").Close();
        Field<SerialPort>("GpsUart").Close();
        Pump(100);
        form.Close();
        form.Dispose();
    }

    T Field<T>(string name) => (T)typeof(Form1).GetField(name, Private).GetValue(form);
    /// <summary>
    /// Calls the handler with a null sender, which is enough for the handlers the tests use.
    /// </summary>
    void Click(string handler) => typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
    string RadioLog => Field<TextBox>("RadioLog").Text;

    static void Pump(int ms)
    {
        // Runs the message loop for the given time so that timers and updates posted from reader
        // threads reach the controls.
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
    }

    /// <summary>
    /// Returns true as soon as done holds; after the deadline it checks done once more, so a late
    /// result still counts.
    /// </summary>
    static bool WaitFor(Func<bool> done, int ms = 5000)
    {
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
        {
            Application.DoEvents();
            if (done()) return true;
        }
        return done();
    }

    const string Ports = "XtendPort=" + StandIns.Radio + "\nGpsPort=" + StandIns.Gps + "\n";

    [Fact]
    public void StartReadsTheSettingsAndOpensTheSavedPorts()
    {
        Open(Ports + "comboDev2=Norvizo\ntextDev2=5\nLogCount=3\nDelay=0.5\n");
        // No dialog means the settings were accepted without complaint.
        Assert.Equal(0, dialogs);
        Assert.Contains(StandIns.Radio, Field<ComboBox>("comboPorts").Items.Cast<string>());
        Assert.Equal(StandIns.Radio, Field<ComboBox>("comboPorts").SelectedItem);
        Assert.True(Field<SerialPort>("XtendUart").IsOpen);
        Assert.True(Field<SerialPort>("GpsUart").IsOpen);
        Assert.Equal("Close", Field<Button>("StartStop").Text);
        Assert.Equal("Norvizo", Field<ComboBox>("comboDev2").SelectedItem);
        Assert.Equal("5", Field<TextBox>("textDev2").Text);
        Assert.Equal(3, Field<NumericUpDown>("LogCount").Value);
    }

    [Fact]
    public void RadioPortOpensAndCloses()
    {
        Open(Ports);
        // StartStop acts as a toggle: the first click closes the radio port and shows "Open", and
        // the second reopens it.
        Click("StartStop_Click");
        Assert.Equal("Open", Field<Button>("StartStop").Text);
        Assert.False(Field<SerialPort>("XtendUart").IsOpen);
        // A logging run on the closed port is refused with a message.
        Field<ComboBox>("comboDev1").SelectedItem = "Loopback";
        Field<TextBox>("textDev1").Text = "3EB3";
        Click("buttonStartLog_Click");
        // Exactly one message box was shown for the refused run.
        Assert.Equal(1, dialogs);
        Click("StartStop_Click");
        Assert.Equal("Close", Field<Button>("StartStop").Text);
        Assert.True(Field<SerialPort>("XtendUart").IsOpen);
    }

    [Fact]
    public void GpsPositionShowsOnceAPortIsChosen()
    {
        // A first start with no GPS port: the port is chosen in the list afterwards.
        Open("XtendPort=" + StandIns.Radio + "\n");
        // The missing GpsPort setting causes exactly one message box when the form starts.
        Assert.Equal(1, dialogs);
        Field<ComboBox>("comboGps").SelectedItem = StandIns.Gps;
        // The text passes as the failure message, so a timeout shows what the group box did say.
        Assert.True(WaitFor(() => Field<GroupBox>("groupBoxGps").Text == "Gps port -88.039900 30.695400 Sats 7"),
            Field<GroupBox>("groupBoxGps").Text);
    }

    [Fact]
    public void DeviceIdIsEnteredAsTextHexOrDecimal()
    {
        Open(Ports);
        Field<TextBox>("ID").Text = "A1B";
        // ID and IDhex stay in sync in both directions: "A1B" gives "3EB3", and "3EB4" gives
        // "A1C".
        Assert.Equal("3EB3", Field<TextBox>("IDhex").Text);
        Field<TextBox>("IDhex").Text = "3EB4";
        Assert.Equal("A1C", Field<TextBox>("ID").Text);
        Field<CheckBox>("NorvizoPing").Checked = true;
        Field<TextBox>("IDhex").Text = "12";
        // With NorvizoPing checked, IDhex is read as decimal, so "12" gives 12, not 0x12 = 18.
        Assert.Equal(12, Field<int>("digiID"));
        Assert.Equal(0, dialogs);
    }

    [Fact]
    public void PingShowsTheSentFrameAndTheReply()
    {
        Open(Ports);
        Field<TextBox>("ID").Text = "A1B";
        Click("PingButton_Click");
        Assert.True(WaitFor(() => RadioLog.Contains(" A<- A1B RSSI")), RadioLog);
        // "->" marks the sent frame and "<-" the reply.
        Assert.Contains(" A-> A1B AER", RadioLog);
        // The stand-in's controller answers only the antenna diagnostic command ('d', 130) with
        // its 11-byte reply; anything else comes back as an 8-byte loopback.
        Assert.Contains(" Length 11", RadioLog);

        Field<CheckBox>("NorvizoPing").Checked = true;
        Field<TextBox>("IDhex").Text = "5";
        Click("PingButton_Click");
        // A Norvizo ping to address 5 gets a 4-byte reply.
        Assert.True(WaitFor(() => RadioLog.Contains(" R<- 5 Length 4")), RadioLog);

        Field<CheckBox>("SuperEx").Checked = true;
        Field<CheckBox>("Repeater").Checked = true;
        Click("PingButton_Click");
        // With SuperEx and Repeater checked, the same address replies with 6 bytes.
        Assert.True(WaitFor(() => RadioLog.Contains(" R<- 5 Length 6")), RadioLog);
        Assert.DoesNotContain("error", RadioLog);
    }

    [Fact]
    public void SpectrumScanDrawsBarsAndReturnsToApiMode()
    {
        Open(Ports);
        var panel = Field<GroupBox>("groupBoxSpectrum");
        Click("buttonSpectrum_Click");
        Assert.Equal("Stop", Field<Button>("buttonSpectrum").Text);
        Assert.True(WaitFor(() =>
        {
            using (var shot = new Bitmap(560, 170))
            {
                // Captures a 560 × 170 screen area from point (15, 15) of the panel, so the window
                // must be visible and uncovered.
                using (var g = Graphics.FromImage(shot)) g.CopyFromScreen(panel.PointToScreen(new Point(15, 15)), Point.Empty, shot.Size);
                // Looks along row 168 of the capture, at x = 10 + 11 × i for 50 positions, and
                // passes when any pixel there is black.
                return Enumerable.Range(0, 50).Any(i => shot.GetPixel(10 + i * 11, 168).ToArgb() == Color.Black.ToArgb());
            }
        }));
        Click("buttonSpectrum_Click");
        Assert.Equal("Start", Field<Button>("buttonSpectrum").Text);
        // Gives the radio time to leave scan mode; the ping that follows shows that API framing
        // works again.
        Pump(300);
        Field<TextBox>("ID").Text = "A1B";
        Click("PingButton_Click");
        Assert.True(WaitFor(() => RadioLog.Contains(" A<- A1B RSSI")), RadioLog);
    }

    string LoggingRun()
    {
        // Four device slots, of which only 3EB5 gets no reply, with two pings each and 0.3 s
        // between them.
        Open(Ports + "comboDev1=Loopback\ntextDev1=3EB3\ncomboDev2=2620\ntextDev2=A1C\n" +
             "comboDev3=Norvizo\ntextDev3=5\ncomboDev4=Loopback\ntextDev4=3EB5\nLogCount=2\nDelay=0.3\n");
        // Waits for the GPS fix so that the row has coordinates.
        Assert.True(WaitFor(() => Field<GroupBox>("groupBoxGps").Text.Contains("Sats 7")));
        string csv = Path.GetTempFileName().Replace(".tmp", ".csv");
        // LogFileName is set directly, which skips any file dialog.
        typeof(Form1).GetField("LogFileName", Private).SetValue(form, csv);
        Field<TextBox>("textLocName").Text = "Gate";
        Click("buttonStartLog_Click");
        return csv;
    }

    [Fact]
    public void LoggingRunWritesOneCsvRow()
    {
        string csv = LoggingRun();
        // These are checked right after the click, with no waiting, so the run has finished by the
        // time the handler returns.
        Assert.Equal("100%", Field<Label>("labelDev1").Text);
        Assert.Equal("100%", Field<Label>("labelDev2").Text);
        Assert.Equal("100%", Field<Label>("labelDev3").Text);
        Assert.Equal("0%", Field<Label>("labelDev4").Text);
        // Splitting on CRLF gives the one row plus an empty string after its final CRLF.
        string[] row = File.ReadAllText(csv).Split(new[] { "\r\n" }, StringSplitOptions.None);
        Assert.Equal(2, row.Length);
        string[] f = row[0].Split(',');
        Assert.Equal(new[] { "-88.039900", "30.695400", "Gate", "3EB3", "100%" }, f.Take(5).ToArray());
        // Field 5 is device 1's signal level, which varies, so only its range is checked.
        Assert.InRange(int.Parse(f[5]), -90, -45);
        Assert.Equal(new[] { "A1C", "100%" }, f.Skip(6).Take(2).ToArray());
        Assert.Equal(new[] { "5", "100%" }, f.Skip(9).Take(2).ToArray());
        // Each device takes three fields; the absent device has 0% and 0, and the row ends with a
        // comma, which gives the trailing empty field.
        Assert.Equal(new[] { "3EB5", "0%", "0", "" }, f.Skip(12).ToArray());
        File.Delete(csv);
    }

    [Fact]
    public void ConvertWritesOnePlacemarkPerRow()
    {
        string csv = LoggingRun();
        // A second click on the log button comes before conversion, and two placemarks are
        // expected below.
        Click("buttonStartLog_Click");
        Click("buttonConvertLog_Click");
        string kml = File.ReadAllText(csv.Replace(".csv", ".kml"));
        Assert.StartsWith("<?xml", kml);
        Assert.Contains("<Document>", kml);
        // Line endings are normalized first, so the check holds with either CRLF or LF.
        Assert.EndsWith("</kml>\n", kml.Replace("\r\n", "\n"));
        // Splitting on the tag gives one more piece than there are placemarks.
        Assert.Equal(2, kml.Split(new[] { "<Placemark>" }, StringSplitOptions.None).Length - 1);
        Assert.Contains("<name>Gate</name>", kml);
        Assert.Contains("<coordinates>-88.039900,30.695400</coordinates>", kml);
        Assert.Contains("3EB3 100%", kml);
        Assert.Equal(0, dialogs);

        // A log named in upper case keeps its rows; a log not written yet converts to nothing.
        string upper = csv.Replace(".csv", ".CSV");
        File.Copy(csv, upper);
        typeof(Form1).GetField("LogFileName", Private).SetValue(form, upper);
        Click("buttonConvertLog_Click");
        // Converting the upper-case log leaves its text identical to the log it was copied from.
        Assert.Equal(File.ReadAllText(csv), File.ReadAllText(upper));
        typeof(Form1).GetField("LogFileName", Private).SetValue(form, csv + ".new.csv");
        // A log that does not exist yet must convert without throwing; an exception would surface
        // through Invoke and fail the test.
        Click("buttonConvertLog_Click");
        File.Delete(csv);
        File.Delete(upper);
        File.Delete(csv.Replace(".csv", ".kml"));
    }

    [Fact]
    public void ClosingSavesTheSettingsForTheNextStart()
    {
        Open(Ports);
        Field<ComboBox>("comboDev3").SelectedItem = "2620";
        Field<TextBox>("textDev3").Text = "3EB4";
        Field<NumericUpDown>("Delay").Value = 1.5m;
        // Closing the form is what writes the settings file.
        CloseForm();
        string ini = File.ReadAllText(StandIns.Ini);
        Assert.Contains("XtendPort=" + StandIns.Radio + "\r\n", ini);
        Assert.Contains("GpsPort=" + StandIns.Gps + "\r\n", ini);
        Assert.Contains("comboDev3=2620\r\n", ini);
        // Builds a new form without Open, so it reads the file the closed form saved; Dispose
        // closes this one.
        form = new Form1();
        form.Show();
        Pump(300);
        Assert.Equal("2620", Field<ComboBox>("comboDev3").SelectedItem);
        Assert.Equal("3EB4", Field<TextBox>("textDev3").Text);
        Assert.Equal(1.5m, Field<NumericUpDown>("Delay").Value);
    }
}
