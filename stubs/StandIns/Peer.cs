// Stands in for a ground control station, an ATAK client or the camera gimbal on the network: a
// UDP peer that listens on a port (or joins a multicast group on an interface) and prints what
// arrives, MAVLink decoded, anything else as text (e.g. CoT XML). "send NAME {json}" on stdin
// answers the last sender; "send host:port NAME {json}" sends to that endpoint.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using IxneMex.Mavlink;

namespace StandIns
{
    public static class Peer
    {
        const byte SysId = 255, CompId = 190;

        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: StandIns peer <port | group:port> [interface]");
                return 2;
            }
            UdpClient udp, sender;
            IPEndPoint group = null;
            if (args[0].Contains(':'))
            {
                group = IPEndPoint.Parse(args[0]);
                string ifname = args.Length > 1 ? args[1] : "lo";
                IPAddress local = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == ifname)
                    .GetIPProperties().UnicastAddresses.First(u => u.Address.AddressFamily == AddressFamily.InterNetwork).Address;
                udp = new UdpClient();
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, group.Port));
                udp.JoinMulticastGroup(group.Address, local);
                // Sends go out of their own socket (own port), so miriRel does not take them for its own.
                sender = new UdpClient(new IPEndPoint(local, 0));
                sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                sender.MulticastLoopback = true;
                Mav.Print("peer joined " + group + " on " + ifname);
            }
            else
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
                sender = udp;
                Mav.Print("peer listening on 127.0.0.1:" + args[0]);
            }

            IPEndPoint lastSender = null;
            TaldalixParser parser = new TaldalixParser();
            parser.PacketReceived += (s, msg) => Mav.Print("from " + lastSender + ": " + Mav.Describe(msg));
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] data;
                    try
                    {
                        data = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    if (sender != udp && from.Port == ((IPEndPoint)sender.Client.LocalEndPoint).Port)
                        continue;
                    lastSender = from;
                    // MAVLink 1 and 2 frames start with 0xFE / 0xFD.
                    if (data.Length > 0 && (data[0] == 0xFD || data[0] == 0xFE))
                        parser.ParseBytes(data);
                    else
                        Mav.Print("from " + from + " text: " + Encoding.UTF8.GetString(data));
                }
            }) { IsBackground = true }.Start();

            Mav.ReadSendLines(() => group ?? lastSender, SysId, CompId, (to, packet) =>
            {
                if (to == null)
                    throw new InvalidOperationException("no target yet");
                sender.Send(packet, packet.Length, to);
            });
            return 0;
        }
    }
}
