using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using NLog;

namespace miriRel
{
    public static class Utils
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>Seconds since the Unix epoch, with the fraction.</summary>
        public static double epoch_sec()
        {
            return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>Microseconds since the Unix epoch.</summary>
        public static ulong epoch_usec()
        {
            return (ulong)((DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10);
        }

        public static DateTime EpochToDateTime(double epochSeconds)
        {
            return DateTime.UnixEpoch.AddSeconds(epochSeconds);
        }

        /// <summary>The exception with its inner exceptions and stack trace, for the log.</summary>
        public static string Detail(Exception e)
        {
            return e.ToString();
        }

        /// <summary>
        /// Writes a line to the log: at Info when important is true, else at Debug.
        /// </summary>
        public static void WriteLog(string message, bool important)
        {
            if (important)
                log.Info(message);
            else
                log.Debug(message);
        }

        public static bool IsMulticastAddress(string address)
        {
            IPAddress ip = IPAddress.Parse(address);
            if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                return ip.IsIPv6Multicast;
            // 224.0.0.0/4
            return (ip.GetAddressBytes()[0] & 0xF0) == 0xE0;
        }

        /// <summary>
        /// True for 255.255.255.255 and for the directed broadcast address of any local IPv4 subnet.
        /// </summary>
        public static bool IsBroadcastAddress(string address)
        {
            IPAddress ip = IPAddress.Parse(address);
            if (ip.AddressFamily != AddressFamily.InterNetwork)
                return false;
            if (ip.Equals(IPAddress.Broadcast))
                return true;

            uint value = ToUInt(ip);
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork && u.PrefixLength < 31)
                .Any(u => (ToUInt(u.Address) | (uint.MaxValue >> u.PrefixLength)) == value);
        }

        private static uint ToUInt(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}
