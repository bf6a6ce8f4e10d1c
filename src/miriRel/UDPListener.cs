using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Listens for UDP datagrams on a port and raises PacketReceived for each one. Send answers
    /// the peer that sent the last datagram.
    /// </summary>
    public class UDPListener
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly UdpClient client;
        private IPEndPoint lastPeer;

        public event Action<IPEndPoint, byte[]> PacketReceived;

        public UDPListener(int port)
        {
            client = new UdpClient(port);
            Task.Run(() => ReceiveLoop(client, r =>
            {
                lastPeer = r.RemoteEndPoint;
                PacketReceived?.Invoke(r.RemoteEndPoint, r.Buffer);
            }));
        }

        /// <summary>
        /// Receives until the client is closed and hands each datagram to handle. A failure in
        /// one datagram is logged and the loop goes on. Shared by the UDP connection classes.
        /// </summary>
        internal static async Task ReceiveLoop(UdpClient client, Action<UdpReceiveResult> handle)
        {
            while (true)
            {
                UdpReceiveResult result;
                try
                {
                    result = await client.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException e)
                {
                    // ICMP port unreachable from an earlier send while the peer is not up yet.
                    log.Debug("UDP receive on {0}: {1}", client.Client.LocalEndPoint, e.Message);
                    continue;
                }
                try
                {
                    handle(result);
                }
                catch (Exception e)
                {
                    log.Warn("Ignoring {0} in UDP PacketReceived. {1}", e.GetType(), e.Message);
                }
            }
        }

        /// <summary>
        /// Sends to the last peer heard from; nothing is sent until a peer has been heard.
        /// </summary>
        public void Send(byte[] data)
        {
            IPEndPoint peer = lastPeer;
            if (peer == null)
                return;
            client.Send(data, data.Length, peer);
        }
    }
}
