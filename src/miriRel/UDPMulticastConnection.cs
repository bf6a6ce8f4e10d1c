/*
 * Joins a UDP multicast group on one named network interface, for IPv4 or IPv6. Received datagrams
 * are raised as PacketReceived events, and SendMulticast sends to the group. The socket is bound
 * to the group port on the wildcard address, with address reuse, and it sends with loopback on.
 * For that reason the receive loop filters out the datagrams this socket sent itself.
 */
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
    /// Joins a multicast group on the named interface, raises PacketReceived for what the group
    /// sends, and sends to the group with SendMulticast. Its own datagrams looped back by the
    /// host are dropped.
    /// </summary>
    public class UDPMulticastConnection
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly UdpClient client;
        private readonly IPEndPoint group;
        private readonly IPAddress localAddress;

        public event Action<IPEndPoint, byte[]> PacketReceived;

        public UDPMulticastConnection(IPAddress address, int port, string interfaceName)
        {
            group = new IPEndPoint(address, port);
            // First throws InvalidOperationException when no interface has exactly this name,
            // because Equals is a case-sensitive comparison.
            NetworkInterface iface = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name.Equals(interfaceName));
            // This is the interface's first unicast address in the group's family, or Any when it
            // has none.
            localAddress = UDP_Connection.InterfaceAddress(interfaceName, address.AddressFamily);

            client = new UdpClient(address.AddressFamily);
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // ReuseAddress, set just before, lets other sockets on this host bind the same port.
            // Because this socket is bound to the group port, its own sends leave with that source
            // port, which the filter below relies on.
            client.Client.Bind(new IPEndPoint(address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, port));
            client.MulticastLoopback = true;
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // IPv6 picks the interface by index for both the join and the outgoing interface,
                // while IPv4 uses localAddress for both.
                int index = iface.GetIPProperties().GetIPv6Properties().Index;
                client.JoinMulticastGroup(index, address);
                client.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, index);
            }
            else
            {
                client.JoinMulticastGroup(address, localAddress);
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
            }
            log.Debug("Joined multicast group {0} on {1} ({2})", group, interfaceName, localAddress);
            Task.Run(() => UDPListener.ReceiveLoop(client, r =>
            {
                // Our own datagram, looped back to the group members on this host.
                if (r.RemoteEndPoint.Port != group.Port || !r.RemoteEndPoint.Address.Equals(localAddress))
                    PacketReceived?.Invoke(r.RemoteEndPoint, r.Buffer);
            }));
        }


        public void SendMulticast(byte[] data)
        {
            try
            {
                // Failures are only logged at Debug level, and the caller is not told that the
                // send failed.
                client.Send(data, data.Length, group);
            }
            catch (SocketException e)
            {
                log.Debug("Multicast send to {0}: {1}", group, e.Message);
            }
        }
    }
}
