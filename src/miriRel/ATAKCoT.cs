/*
 * Builds one Cursor-on-Target event for a given position and sends it as a single UDP datagram to
 * the endpoint fixed at construction. Each call stamps time and start with the current UTC instant
 * and sets stale 30 seconds later. The one UdpClient is made in the constructor and reused for
 * every send. Send failures are only logged at Debug, so the caller goes on and that position
 * report is lost.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Sends the platform position to ATAK: one Cursor-on-Target XML event per call, in one UDP
    /// datagram to the ATAK endpoint.
    /// </summary>
    public class ATAKCoT
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private const string CoTTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        // An event is stale when no newer one came in this time.
        private static readonly TimeSpan StaleAfter = TimeSpan.FromSeconds(30);

        private readonly IPEndPoint endpoint;
        private readonly UdpClient client;

        public ATAKCoT(IPEndPoint endpoint)
        {
            this.endpoint = endpoint;
            // The socket takes the endpoint's address family, so an IPv6 endpoint gets an IPv6
            // socket; it is not connected, and each Send names the endpoint.
            client = new UdpClient(endpoint.AddressFamily);
        }

        public void generateCoT(string latitude, string longitude, string altitude, string serialNumber)
        {
            // One instant feeds time, start and stale, so the three agree and stale is exactly
            // StaleAfter past time.
            DateTime now = DateTime.UtcNow;
            // a-f-A-M-H-Q: friendly, air, military, rotary wing, drone.
            XElement cot = new XElement("event",
                new XAttribute("version", "2.0"),
                new XAttribute("uid", serialNumber),
                new XAttribute("type", "a-f-A-M-H-Q"),
                new XAttribute("how", "m-g"),
                new XAttribute("time", now.ToString(CoTTimeFormat)),
                new XAttribute("start", now.ToString(CoTTimeFormat)),
                new XAttribute("stale", (now + StaleAfter).ToString(CoTTimeFormat)),
                new XElement("point",
                    new XAttribute("lat", latitude),
                    new XAttribute("lon", longitude),
                    new XAttribute("hae", altitude),
                    new XAttribute("ce", "9999999.0"),
                    new XAttribute("le", "9999999.0")),
                new XElement("detail",
                    new XElement("contact", new XAttribute("callsign", serialNumber))));

            // XElement.ToString leaves out the XML declaration, so it is added by hand;
            // DisableFormatting keeps the event on one line. The coordinate strings go into the
            // attributes exactly as the caller passed them.
            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + cot.ToString(SaveOptions.DisableFormatting));
            try
            {
                client.Send(data, data.Length, endpoint);
            }
            catch (SocketException e)
            {
                // Only SocketException is caught; any other exception from Send reaches the
                // caller.
                log.Debug("CoT send to {0}: {1}", endpoint, e.Message);
            }
        }
    }
}
