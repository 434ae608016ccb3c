/*
 * Takes QSO records that arrive as ADIF-style text over UDP and enters them into a running
 * WriteLog instance through COM, showing one status line per record in a read-only text box. On
 * load the form restores the saved contest choice and starts a UdpQsoListener, whose callback
 * OnStringReceived runs on the UI thread. That callback finds the WriteLog document object and
 * creates an entry. It then maps each parsed ADIF key to a WriteLog field number from a lazily
 * built cache, applies contest-specific fields and enters the QSO. The chosen contest is saved
 * again when the form closes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Collections.Generic;
using WriteLogClrTypes;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;
using LogFromUDPtoWriteLog.Properties;

namespace LogFromUDPtoWriteLog
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the name-to-number map by asking the entry for the ADIF name of field numbers 1
        /// through 199, stopping at the first null. Names are stored lowercased as dictionary keys
        /// because ParseQSO lowercases its keys too; for example, if field 3 reports CALL, the map
        /// gets call→3.
        /// </summary>
        void CacheWriteLogFields(ISingleEntry entry)
        {
            m_adifNames.Clear();
            m_adifFieldNumbers.Clear();
            // Determine the available field names by looping
            for (short i = 1; i < 200; i++)
            {
                string name = entry.GetAdifNameN(i);
                if (name == null) break;
                m_adifNames.Add(name);
                m_adifFieldNumbers[name.ToLower()] = i;
            }
        }
        /// <summary>
        /// Keeps field names in WriteLog's own case; only its emptiness is checked, to tell whether
        /// the cache has been filled.
        /// </summary>
        private List<string> m_adifNames = new List<string>();
        private Dictionary<string, short> m_adifFieldNumbers = new Dictionary<string, short>();

        private void MainForm_Load(object sender, EventArgs e)
        {
            Settings.Default.Reload();
            comboBoxContestSelection.SelectedIndex = Settings.Default.ContestSelection;
            // Received text reaches OnStringReceived through BeginInvoke on this form, so the
            // handler runs on the UI thread and may touch the controls directly.
            UdpQsoListener listener = new UdpQsoListener(this);
            listener.receiveNotify += OnStringReceived;
            textBoxReceived.Text = string.Format("Listening on UDP port {0} {1}\r\n", UdpQsoListener.UDP_PORT, (UdpQsoListener.LOCAL_MACHINE_ONLY ? "this machine only" : "on all network interfaces"));
        }

        /// <summary>
        /// Public static delegate, so the way the WriteLog document object is found can be swapped
        /// by assigning another function.
        /// </summary>
        public static Func<string, object> GetActiveObject = Marshal.GetActiveObject;
        /// <summary>
        /// Cap on the length of the display text box; older text is trimmed from the front.
        /// </summary>
        const int MAX_CHARS_IN_LOG = 64000;
        void OnStringReceived(string s)
        {
            string result = "";
            string resultOk = "OK";
            // result works as a stage marker: each step sets it before the call that may throw, so
            // the catch block reports which stage failed, e.g. an unparsable freq gives NG freq
            // followed by the exception message.
            try
            {
                result = "NG WriteLog not running";
                var w = (IWriteL)GetActiveObject("WriteLog.Document");

                ISingleEntry wse = (ISingleEntry)w.CreateEntry();
                wse.ClearEntry();
                // Decides once per QSO which WriteLog call stores RST values, depending on whether
                // this WriteLog exposes SetFieldNnoValidate.
                var rstSetter = GetRstSetter((IDispatch)wse);

                result = "NG WL ADIF";
                // The cache is filled only for the first QSO; after that it is rebuilt only when a
                // stored number no longer matches its name.
                if (!m_adifNames.Any()) CacheWriteLogFields(wse);

                result = "NG";
                Dictionary<string, string> values = ParseQSO.Parse(s);

                result = "NG freq";   
                string val;
                double freqTransmit = 0;
                double freqReceive = 0;
                // ADIF frequencies are in MHz and WriteLog is given kHz: freq 14.080 gives 14080
                // for both receive and transmit.
                if (values.TryGetValue("freq", out val)) freqReceive = freqTransmit = Double.Parse(val, CultureInfo.InvariantCulture) * 1000; // MHz => kHz
                // freq_rx overrides only the receive side: freq 14.080 with freq_rx 14.082 gives
                // receive 14082 and transmit 14080; with no freq, transmit copies receive.
                if (values.TryGetValue("freq_rx", out val)) { freqReceive = Double.Parse(val, CultureInfo.InvariantCulture) * 1000; if (freqTransmit == 0 ) freqTransmit = freqReceive; } // MHz => kHz

                result = "NG keys";   
                // Keys that have no WriteLog field are skipped silently.
                foreach (var key in values.Keys)
                {
                    short fldnum;
                    if (m_adifFieldNumbers.TryGetValue(key, out fldnum))
                    {
                        var adifName = wse.GetAdifNameN(fldnum);
                        // If the number no longer names this key, the cache is rebuilt and the key
                        // looked up again; a key still unknown is skipped.
                        if (adifName != key)
                        {
                            CacheWriteLogFields(wse);
                            if (!m_adifFieldNumbers.TryGetValue(key, out fldnum)) continue;
                        }
                        string val2 = values[key];
                        // Any key beginning with rst, such as rst_sent or rst_rcvd, goes through
                        // the setter picked by GetRstSetter instead of plain SetFieldN.
                        if (key.StartsWith("rst"))
                            rstSetter(wse, fldnum, val2);
                        else
                            wse.SetFieldN(fldnum, val2);
                    }
                }

                result = "NG contest";   
                // Index 0 is the only contest with extra handling; any other index logs just the
                // generic fields.
                switch( comboBoxContestSelection.SelectedIndex)
                {
                    case 0:  // ARRL RTTY RoundUp
                        result = "NG ct mode";   
                        short fld;
                        if ( values.TryGetValue("mode", out val) && m_adifFieldNumbers.TryGetValue("app_writelog_dgtl", out fld)) wse.SetFieldN(fld, val);
                        result = "NG ct qth";   
                        if (m_adifFieldNumbers.TryGetValue("app_writelog_qth", out fld))
                        {
                            // The first of state, province or srx that is present fills the QTH
                            // field.
                            if (values.TryGetValue("state", out val) || values.TryGetValue("province", out val) || values.TryGetValue("srx", out val))  wse.SetFieldN(fld, val);
                        }
                        result = "NG ct freq";
                        try
                        {
                            // If the extended call throws, the fallback passes only the receive
                            // frequency, as whole hertz: 14080.5 kHz becomes 14080500.
                            wse.SetLogFrequencyEx(6, freqReceive, freqTransmit, 0);
                        }
                        catch( Exception )
                        {
                            int config_k = (int)(freqReceive * 1000); // convert kHz to hz
                            result = "NG ct fpfreq";   
                            wse.SetLogFrequency(6, config_k);    
                        } 
                        break;
                    default:
                        break;
                }

                // The message set inside also covers a non-numeric or negative stx, since
                // UInt32.Parse fails on those.
                if (values.TryGetValue("stx", out val))    // outgoing serial needs WL 12.35
                {
                    result = "WL 12.35 required to log outgoing serial numbers";
                    wse.SerialNumber = UInt32.Parse(val, CultureInfo.InvariantCulture);
                }

                result = "NG time";   
                string date, time;
                // Both date and time must be present; otherwise no time is set on the entry.
                if (values.TryGetValue("qso_date", out date) && values.TryGetValue("time_on", out time))
                {
                    try {
                        wse.SetDateTimeFromADIF(date, time);
                    } catch( COMException ex ) {
                        // One specific COM error from SetDateTimeFromADIF is tolerated: the QSO is
                        // still entered and the status reads OK (current time); any other COM
                        // error goes to the outer catch.
                        if (ex.HResult == -2147352573)
                        {
                            // that's fine :-)
                            resultOk = "OK (current time)";
                        } else throw ex;
                    }
                }

                result = "NG EnterQSO";   
                wse.EnterQso();
                result = resultOk;
            }
            catch (Exception x)
            {
                result += " \"" + x.Message + "\"" + "\r\n";
            }

            // Each record adds its status plus the raw received text; past 64000 characters only
            // the newest 64000 are kept, so 64100 characters drops the first 100.
            textBoxReceived.Text += result + " " + s + "\r\n";
            var pos = textBoxReceived.Text.Length;
            if (pos > MAX_CHARS_IN_LOG)
            {
                textBoxReceived.Text = textBoxReceived.Text.Substring(pos - MAX_CHARS_IN_LOG);
                pos = textBoxReceived.Text.Length;
            }
            // Moving the caret to the end and scrolling keeps the newest line visible.
            textBoxReceived.SelectionStart = pos;
            textBoxReceived.ScrollToCaret();
        }
        private void textBoxReceived_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var log = textBoxReceived.Text;
            if (!string.IsNullOrEmpty(log))
            {
                // Double-click copies the whole log to the clipboard; empty text is skipped.
                Clipboard.SetText(log);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This index is the one MainForm_Load restores at the next start.
            Settings.Default.ContestSelection = comboBoxContestSelection.SelectedIndex;
            Settings.Default.Save();
        }

        void SetRstOldWL(ISingleEntry se, short idx, string value)
        {
            // This is the only way that works in old WriteLog... no idea why.
            se.SetFieldN(idx, value);
        }

        void SetRstNewWL(ISingleEntry se, short idx, string value)
        {
            se.SetFieldNnoValidate(idx, value);
        }

        delegate void RstSetter(ISingleEntry se, short idx, string value);
        /// <summary>
        /// Probes the entry's dispatch interface by name rather than calling the method, so the
        /// check itself has no side effect on the entry.
        /// </summary>
        RstSetter GetRstSetter(IDispatch disp)
        {
            string[] names = new string[1];
            int[] dispids = new int[1];
            names[0] = "SetFieldNnoValidate";
            var id = Guid.Empty;
            try
            {
                // Only success matters here; the returned dispatch id is not used.
                disp.GetIDsOfNames(ref id, names, 1, 0x800, dispids);
                return (se, idx, rst) => SetRstNewWL(se, idx, rst);
            } catch( COMException ex )
            {
                // An unknown name falls back to SetFieldN; any other COM error propagates to
                // OnStringReceived, which reports it under its current stage.
                if (ex.HResult != DISP_E_UNKNOWNNAME)
                {
                    throw ex;
                }
                // else drop through and return old function
            }
            return (se, idx, rst) => SetRstOldWL(se, idx, rst);
        }

        const int DISP_E_UNKNOWNNAME = -2147352570;

        // https://docs.microsoft.com/en-us/dotnet/framework/interop/how-to-marshal-an-interface-parameter
        [
      ComImport(),
      InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
      Guid("00020400-0000-0000-C000-000000000046")
        ]
        // Define the IDispatch interface by annotating with appropriate attributes.
        interface IDispatch
        {
            /// <summary>
            /// Declared IUnknown-based with the standard IDispatch IID, so methods map to IDispatch
            /// slots in declaration order and GetIDsOfNames must stay third.
            /// </summary>
            int GetTypeInfoCount();

            [return: MarshalAs(UnmanagedType.Interface)]
            ITypeInfo GetTypeInfo(
                [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs(UnmanagedType.U4)] int lcid);

            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray)]
           string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames,
                [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray)]
           int[] rgDispId);
        }
    }
}
