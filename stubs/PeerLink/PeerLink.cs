// Stand-in for Steam's peer-to-peer networking (the link between the two players' games in the
// shipped game; it cannot be had here). It links two processes over one TCP connection on
// 127.0.0.1 and carries framed byte packets (a 4-byte length, then the bytes) each way.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PeerLink
{
    public class Peer : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();

        private Peer(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        /// <summary>
        /// Waits on 127.0.0.1:port for the other node and links to the first one that connects.
        /// </summary>
        public static Peer Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                return new Peer(listener.AcceptTcpClient());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Links to the node listening on 127.0.0.1:port, trying again until it listens or
        /// timeoutMs has passed.
        /// </summary>
        public static Peer Connect(int port, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return new Peer(client);
                }
                catch (SocketException)
                {
                    client.Dispose();
                    if (DateTime.UtcNow > end)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        public void Send(byte[] packet)
        {
            lock (sendLock)
            {
                stream.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                stream.Write(packet, 0, packet.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Waits for the next packet; null once the link is closed.
        /// </summary>
        public byte[] Receive()
        {
            try
            {
                byte[] length = new byte[4];
                stream.ReadExactly(length, 0, 4);
                byte[] packet = new byte[BitConverter.ToInt32(length, 0)];
                stream.ReadExactly(packet, 0, packet.Length);
                return packet;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
