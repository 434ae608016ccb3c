// Stand-in for WriteLog, the contest logger, which is a Windows program reached through COM.
// It hands LogFromUDPtoWriteLog a "WriteLog.Document" that keeps the entered QSOs in memory
// and writes each one as a line to standard output; then it runs the program's own entry point.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using LogFromUDPtoWriteLog;

namespace WriteLog
{
    public static class StandIn
    {
        [STAThread]
        static void Main()
        {
            var document = new Document();
            MainForm.GetActiveObject = name => name == "WriteLog.Document" ? document.Proxy : Marshal.GetActiveObject(name);
            typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
        }
    }

    // Stand-in for WriteLog's document (IWriteL).
    public class Document
    {
        const string IID_IWRITEL = "220604AC-18FC-11D1-8419-00400534A64D";
        const string IID_ISINGLEENTRY = "3DDE0CE0-2BC1-11D1-883A-3C8B00C10000";

        public object Proxy { get; }
        public List<string> Log { get; } = new List<string>();

        public Document()
        {
            Proxy = new ComProxy(this, IID_IWRITEL).GetTransparentProxy();
        }

        public object CreateEntry()
        {
            return new ComProxy(new Entry(this), IID_ISINGLEENTRY).GetTransparentProxy();
        }

        internal void Enter(string qso)
        {
            Log.Add(qso);
            Console.WriteLine(qso);
        }
    }

    // Stand-in for WriteLog's entry (ISingleEntry).
    public class Entry
    {
        static readonly string[] ADIF_NAMES = { "CALL", "RST_SENT", "RST_RCVD", "APP_WRITELOG_QTH", "APP_WRITELOG_DGTL" };

        Document m_document;
        string[] m_fields;
        DateTime m_time;
        short m_mode;
        double m_receiveKhz;
        double m_transmitKhz;
        uint m_serial;

        public Entry(Document document)
        {
            m_document = document;
            ClearEntry();
        }

        public void ClearEntry()
        {
            m_fields = new string[ADIF_NAMES.Length];
            m_time = DateTime.UtcNow;
            m_mode = 0;
            m_receiveKhz = m_transmitKhz = 0;
            m_serial = 0;
        }

        public string GetAdifNameN(short fieldNumber)
        {
            return fieldNumber >= 1 && fieldNumber <= ADIF_NAMES.Length ? ADIF_NAMES[fieldNumber - 1] : null;
        }

        public int SetFieldN(short fieldNumber, string value)
        {
            m_fields[fieldNumber - 1] = value;
            return 0;
        }

        public int SetFieldNnoValidate(short fieldNumber, string value)
        {
            return SetFieldN(fieldNumber, value);
        }

        public short SetLogFrequencyEx(short mode, double receiveFrequency, double transmitFrequency, short split)
        {
            m_mode = mode;
            m_receiveKhz = receiveFrequency;
            m_transmitKhz = transmitFrequency;
            return 0;
        }

        public short SetLogFrequency(short mode, int frequency)
        {
            return SetLogFrequencyEx(mode, frequency / 1000.0, frequency / 1000.0, 0);
        }

        public void set_SerialNumber(uint serial)
        {
            m_serial = serial;
        }

        public void SetDateTimeFromADIF(string adifDate, string adifTime)
        {
            m_time = DateTime.ParseExact(adifDate + adifTime, new[] { "yyyyMMddHHmm", "yyyyMMddHHmmss" },
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public void EnterQso()
        {
            var fields = ADIF_NAMES.Select((name, i) => name + "=" + m_fields[i]);
            m_document.Enter(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} RX={2:0.###} TX={3:0.###} MODE={4} SERIAL={5}",
                m_time, string.Join(" ", fields), m_receiveKhz, m_transmitKhz, m_mode, m_serial));
        }
    }

    // Makes a plain object look like a COM object to the program: it casts to the [ComImport]
    // interface of the given IID and to IDispatch, and each call goes to the public method of that name.
    class ComProxy : RealProxy, IRemotingTypeInfo
    {
        const string IID_IDISPATCH = "00020400-0000-0000-C000-000000000046";
        const int DISP_E_UNKNOWNNAME = -2147352570;

        object m_target;
        Guid m_iid;

        public ComProxy(object target, string iid) : base(typeof(MarshalByRefObject))
        {
            m_target = target;
            m_iid = new Guid(iid);
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsImport && (fromType.GUID == m_iid || fromType.GUID == new Guid(IID_IDISPATCH));
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = call.Args;
            try
            {
                object ret = null;
                if (call.MethodName == "GetIDsOfNames")
                {
                    var names = (string[])args[1];
                    var ids = (int[])args[4];
                    var methods = m_target.GetType().GetMethods().Select(m => m.Name).ToList();
                    for (int i = 0; i < names.Length; i++)
                    {
                        // Names are matched with case counted here, unlike COM Automation, where
                        // member names are looked up without regard to case.
                        ids[i] = methods.IndexOf(names[i]);
                        if (ids[i] < 0)
                            throw new COMException("Unknown name " + names[i], DISP_E_UNKNOWNNAME);
                    }
                }
                else
                {
                    ret = m_target.GetType().GetMethod(call.MethodName).Invoke(m_target, args);
                }
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception x)
            {
                return new ReturnMessage(x is TargetInvocationException ? x.InnerException : x, call);
            }
        }
    }
}
