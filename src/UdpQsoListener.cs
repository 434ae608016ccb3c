/*
 * Listens for UDP datagrams and hands each one, decoded as ASCII, to a callback on the UI thread
 * of the given control. Port and scope come from app settings read once at type load, and
 * reception is a chain of asynchronous receives, each restarted in the previous one's completion.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Configuration;

namespace LogFromUDPtoWriteLog
{
    class UdpQsoListener
    {

        /// <summary>
        /// A missing or non-integer setting makes type initialization fail, so the first use of the
        /// class throws.
        /// </summary>
        public static int UDP_PORT = Int32.Parse(ConfigurationManager.AppSettings["UDP_PORT"].ToString());
        /// <summary>
        /// Any nonzero value binds to loopback only; zero binds to all interfaces.
        /// </summary>
        public static bool LOCAL_MACHINE_ONLY = Int32.Parse(ConfigurationManager.AppSettings["LOCAL_MACHINE_ONLY"].ToString()) != 0;

        public delegate void ReceivedString(string s);
        public ReceivedString receiveNotify
        {
            get { return m_del; }
            set { m_del = value; }
        }
        UdpClient listener = new UdpClient();
        Control invoker;
        ReceivedString m_del;
        public UdpQsoListener(Control invoker)
        {
            this.invoker = invoker;
            IPEndPoint groupEP = new IPEndPoint(LOCAL_MACHINE_ONLY ? IPAddress.Loopback : IPAddress.Any, UDP_PORT);
            listener.Client.Bind(groupEP);
            listener.BeginReceive(UdpReceive, null);
        }
        private void UdpReceive(IAsyncResult ar)
        {
            IPEndPoint groupEP = null;
            byte[] data = listener.EndReceive(ar, ref groupEP);
            // The next receive starts before dispatching, and BeginInvoke queues without waiting,
            // so reading continues while the UI handles this datagram.
            listener.BeginReceive(UdpReceive, null);
            if (data != null && m_del != null && invoker != null)
                invoker.BeginInvoke(m_del, Encoding.ASCII.GetString(data));
        }

    }
}
