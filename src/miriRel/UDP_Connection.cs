using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Sends UDP datagrams to one address:port (unicast or broadcast) and raises PacketReceived
    /// for the replies. With an interface name the socket is bound to that interface's address.
    /// </summary>
    public class UDP_Connection
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly UdpClient client;
        private readonly IPEndPoint remote;

        public event Action<IPEndPoint, byte[]> PacketReceived;

        public UDP_Connection(IPAddress address, int port, string interfaceName)
        {
            remote = new IPEndPoint(address, port);
            client = new UdpClient(new IPEndPoint(InterfaceAddress(interfaceName, address.AddressFamily), 0));
            client.EnableBroadcast = true;
            log.Debug("UDP connection {0} -> {1}", client.Client.LocalEndPoint, remote);
            Task.Run(() => UDPListener.ReceiveLoop(client, r => PacketReceived?.Invoke(r.RemoteEndPoint, r.Buffer)));
        }

        /// <summary>
        /// The first address of the named interface in the given family; Any without a name.
        /// </summary>
        internal static IPAddress InterfaceAddress(string interfaceName, AddressFamily family)
        {
            IPAddress any = family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
            if (string.IsNullOrEmpty(interfaceName))
                return any;
            NetworkInterface iface = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name.Equals(interfaceName));
            return iface.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == family) ?? any;
        }


        public void Send(byte[] data)
        {
            try
            {
                client.Send(data, data.Length, remote);
            }
            catch (SocketException e)
            {
                log.Debug("UDP send to {0}: {1}", remote, e.Message);
            }
        }

        internal void Close()
        {
            client.Close();
        }
    }
}
