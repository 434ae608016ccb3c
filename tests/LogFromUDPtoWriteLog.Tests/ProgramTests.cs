/*
 * Runs the real program in this process on a background STA thread, one instance for every test,
 * and drives it with UDP datagrams sent to 127.0.0.1. Results are read from the form's log box and
 * from the in-memory WriteLog Document, whose proxy reaches the program through
 * MainForm.GetActiveObject. Each control is touched only through Form.Invoke, since the form lives
 * on the program's thread.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LogFromUDPtoWriteLog.Properties;
using WriteLog;
using Xunit;

namespace LogFromUDPtoWriteLog.Tests
{
    // The program started as Program.Main starts it, once for all tests: its UDP socket stays bound.
    public class RunningProgram : IDisposable
    {
        public MainForm Form;
        public Document WriteLog = new Document();
        /// <summary>
        /// Read once when the fixture is built, so Send keeps reaching the running program after
        /// the close test sets UDP_PORT to 0.
        /// </summary>
        int m_port = UdpQsoListener.UDP_PORT;   // the port the program listens on

        public RunningProgram()
        {
            Settings.Default.ContestSelection = 0;   // the choice kept from an earlier run: ARRL Rtty RoundUp
            Settings.Default.Save();
            // STA is what Windows Forms and the clipboard need, and a background thread won't keep
            // the test process alive if the form stays open.
            var thread = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            WaitFor(() => Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated);
            Form = (MainForm)Application.OpenForms[0];
            // The first text the log box gets is the listening line checked in
            // Start_ListensAndChoosesContest, so this waits for that line.
            WaitFor(() => OnUi(() => Log(Form).Text) != "");
        }

        public static TextBox Log(Form form) => (TextBox)form.Controls.Find("textBoxReceived", false)[0];
        public static ComboBox Contest(Form form) => (ComboBox)form.Controls.Find("comboBoxContestSelection", false)[0];

        public T OnUi<T>(Func<T> f) => (T)Form.Invoke(f);

        // Sends one datagram to the program and gives the lines it added to the log box.
        public string Send(string datagram)
        {
            int before = OnUi(() => Log(Form).Text.Length);
            using (var client = new UdpClient())
            {
                var bytes = Encoding.ASCII.GetBytes(datagram);
                client.Send(bytes, bytes.Length, "127.0.0.1", m_port);
            }
            string added = null;
            // Done once the added text ends with the datagram and CRLF, as the program's OK or NG
            // line for it does: sending <call:4>K1AB<eor> waits for text ending in
            // <call:4>K1AB<eor> and CRLF.
            WaitFor(() => (added = OnUi(() => Log(Form).Text.Substring(before))).EndsWith(datagram + "\r\n"));
            return added;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart, about ten seconds, then asserts once more so a
            // timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Form.BeginInvoke((Action)Form.Close);
        }
    }

    public class ProgramTests : IClassFixture<RunningProgram>
    {
        RunningProgram m_program;

        public ProgramTests(RunningProgram program)
        {
            m_program = program;
            // Set again before every test, so the replacement in Datagram_WithoutWriteLog_IsNg
            // doesn't carry into later tests.
            MainForm.GetActiveObject = name => program.WriteLog.Proxy;
        }

        [Fact]
        public void Start_ListensAndChoosesContest()
        {
            Assert.Equal("WriteLog UDP Listener", m_program.Form.Text);
            Assert.Equal("ARRL Rtty RoundUp", m_program.OnUi(() => RunningProgram.Contest(m_program.Form).Text));
            Assert.StartsWith("Listening on UDP port 2333 this machine only\r\n", m_program.OnUi(() => RunningProgram.Log(m_program.Form).Text));
        }

        [Fact]
        public void Datagram_WithoutWriteLog_IsNg()
        {
            MainForm.GetActiveObject = Marshal.GetActiveObject;
            var lines = m_program.Send("<call:4>K1AB<eor>");
            Assert.StartsWith("NG WriteLog not running \"", lines);
        }

        [Fact]
        public void DoubleClick_CopiesLog()
        {
            var copied = m_program.OnUi(() =>
            {
                var log = RunningProgram.Log(m_program.Form);
                Clipboard.Clear();
                // OnMouseDoubleClick is protected, so reflection raises the double-click without a
                // mouse; the clipboard calls stay on the STA UI thread.
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(log, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
                return Clipboard.GetText() == log.Text;
            });
            Assert.True(copied);
        }

        [Fact]
        public void Close_SavesContestChoice_ChosenAtNextStart()
        {
            var chosen = m_program.OnUi(() =>
            {
                Settings.Default.ContestSelection = -1;
                Settings.Default.Save();
                // Port 0 lets the system pick a free port, so this second form's listener doesn't
                // ask for the port the fixture's program holds.
                UdpQsoListener.UDP_PORT = 0;
                var form = new MainForm();
                form.Show();
                var atStart = RunningProgram.Contest(form).SelectedIndex;
                RunningProgram.Contest(form).SelectedIndex = 0;
                form.Close();
                // Reload reads the saved value back, so the 0 found here was saved by Close; with
                // -1 at start the result is (-1, 0).
                Settings.Default.Reload();
                return Tuple.Create(atStart, Settings.Default.ContestSelection);
            });
            Assert.Equal(Tuple.Create(-1, 0), chosen);
        }

        [Fact]
        public void Qso_IsEnteredIntoWriteLog()
        {
            var qso = "<call:4>W1AW<rst_sent:3>599<rst_rcvd:3>599<state:2>CT<freq:6>14.085<mode:4>RTTY<qso_date:8>20260103<time_on:4>1830<stx:2>12<eor>";
            var lines = m_program.Send("<command:3>LOG<parameters:" + qso.Length + ">" + qso);
            Assert.StartsWith("OK <command:3>LOG", lines);
            // Worked mapping: freq 14.085 MHz gives RX and TX 14085 kHz, RTTY gives mode 6 and
            // fills the DGTL field, state fills QTH, stx 12 becomes the serial, and the date and
            // time give 18:30:00.
            Assert.Equal("2026-01-03 18:30:00 CALL=W1AW RST_SENT=599 RST_RCVD=599 APP_WRITELOG_QTH=CT APP_WRITELOG_DGTL=RTTY RX=14085 TX=14085 MODE=6 SERIAL=12",
                m_program.WriteLog.Log.Last());
        }

        [Fact]
        public void Qso_AfterWriteLogFieldLayoutChanges_GoesToNewField()
        {
            m_program.Send("<call:4>K1AA<eor>");   // the program caches WriteLog's field layout
            // ADIF_NAMES is readonly but its elements are not, so reversing it in place makes each
            // field number name another field, as if the layout had changed under the program's
            // cache.
            var names = (string[])typeof(Entry).GetField("ADIF_NAMES", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Array.Reverse(names);
            try
            {
                Assert.StartsWith("OK", m_program.Send("<call:4>W1AW<rst_sent:3>599<eor>"));
                // CALL now sits in field 5 and RST_SENT in field 4, so this order shows the
                // program used the new layout.
                Assert.Contains(" RST_RCVD= RST_SENT=599 CALL=W1AW ", m_program.WriteLog.Log.Last());
            }
            finally
            {
                Array.Reverse(names);
            }
        }

        [Fact]
        public void RttyRoundup_QthFromSrx_FreqRxAloneGivesBoth()
        {
            Assert.StartsWith("OK", m_program.Send("<call:4>K1ZZ<srx:3>042<freq_rx:6>21.085<eor>"));
            // In this contest srx fills the QTH field, and freq_rx 21.085 MHz with no freq gives
            // 21085 kHz for both RX and TX.
            Assert.Contains("CALL=K1ZZ RST_SENT= RST_RCVD= APP_WRITELOG_QTH=042 APP_WRITELOG_DGTL= RX=21085 TX=21085 MODE=6", m_program.WriteLog.Log.Last());
        }

        [Fact]
        public void BadFreqOrTime_IsNg_NothingEntered()
        {
            int entered = m_program.WriteLog.Log.Count;
            Assert.StartsWith("NG freq \"", m_program.Send("<call:4>K1AB<freq:3>abc<eor>"));
            Assert.StartsWith("NG time \"", m_program.Send("<call:4>K1AB<qso_date:8>2026x103<time_on:4>1830<eor>"));
            Assert.Equal(entered, m_program.WriteLog.Log.Count);
        }
    }
}
