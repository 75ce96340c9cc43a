// Stands in for the maker's LaNet library (namespace LaNet.TCP), which no registry serves: written
// from its callers in this tree. The framing is this stand-in's own; stubs/Server uses MessageFrame too.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace LaNet.TCP
{
    /// <summary>
    /// One message on the wire: a 4-byte length in network byte order, then that many bytes of UTF-8 text.
    /// </summary>
    public static class MessageFrame
    {
        public static void Write(Stream stream, string message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message);
            byte[] frame = new byte[4 + body.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length)).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>The next whole message; null when the stream ends cleanly between messages.</summary>
        public static string Read(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4, true);
            if (head == null) return null;
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 0));
            if (length < 0) throw new IOException("Bad frame length " + length);
            return Encoding.UTF8.GetString(ReadExactly(stream, length, false));
        }

        private static byte[] ReadExactly(Stream stream, int count, bool mayEnd)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n == 0)
                {
                    if (done == 0 && mayEnd) return null;
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return buffer;
        }
    }

    public delegate void MessageReceivedHandler(string message);

    public delegate void DisconnectedHandler();

    /// <summary>
    /// TCP client of the telephony server: Connect starts a background loop that raises MessageReceived
    /// with each whole message, and Disconnected once when the server ends the connection or it breaks
    /// (not after Close). Handlers run on the loop's thread.
    /// </summary>
    public class CarmonaAppsSyncClient
    {
        private TcpClient client;
        private NetworkStream stream;
        private readonly object sendLock = new object();
        private volatile bool closed;

        public event MessageReceivedHandler MessageReceived;
        public event DisconnectedHandler Disconnected;

        public bool Connect(string host, int port)
        {
            try
            {
                client = new TcpClient();
                client.Connect(host, port);
                stream = client.GetStream();
            }
            catch (SocketException)
            {
                client.Close();
                client = null;
                return false;
            }
            closed = false;
            new Thread(ReceiveLoop) { IsBackground = true, Name = "CarmonaAppsSyncClient" }.Start();
            return true;
        }

        /// <summary>
        /// Sends one message; false when not connected or the write fails. The two flags keep the
        /// callers' form of the call; the frame does not depend on them.
        /// </summary>
        public bool Send(string message, bool flag1, bool flag2)
        {
            if (stream == null || closed) return false;
            try
            {
                lock (sendLock) MessageFrame.Write(stream, message);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        public bool xmlSend(XmlDocument doc)
        {
            return Send(doc.OuterXml, false, false);
        }

        public void Close()
        {
            closed = true;
            if (client != null) client.Close();
        }

        private void ReceiveLoop()
        {
            NetworkStream s = stream;
            try
            {
                string message;
                while ((message = MessageFrame.Read(s)) != null)
                    MessageReceived?.Invoke(message);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            if (!closed)
            {
                closed = true;
                client.Close();
                Disconnected?.Invoke();
            }
        }
    }
}
