/*
 * Keeps one UDP link to the TaldaLix server, whose address, port and interface come from the
 * settings. SendToTaldalix writes outgoing frames straight to the socket. Incoming datagrams go
 * through FromServer into a shared parser, whose handler forwards each parsed message to ArcSoft
 * tagged with the sender.
 */
using System;
using System.Net;
using IxneMex.Mavlink;
using NLog;

namespace miriRel
{
    /// <summary>
    /// The link to the TaldaLix server: taldalix-dialect MAVLink over UDP to the endpoint of
    /// taldalix.conf. Frames coming back are parsed and handed to ArcSoft with their sender as
    /// the source.
    /// </summary>
    public class taldalixCommMgr
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static taldalixCommMgr _instance = null;
        private static readonly object _padlock = new object();

        private readonly UDP_Connection server;
        private readonly TaldalixParser parser = new TaldalixParser();
        /// <summary>
        /// Set by FromServer under the parser lock just before ParseBytes; the handler reads it to
        /// name the source.
        /// </summary>
        private string lastSource = "";

        /// <summary>The link the server traffic goes over.</summary>
        public MAVLink.COMM_INTERFACE CurrentCOMMMode { get; set; } = MAVLink.COMM_INTERFACE.CELLULAR;

        private taldalixCommMgr()
        {
            taldalixConfig config = taldalixConfig.GetInstance();
            IPAddress address = IPAddress.Parse(config.GetConfigString("TALDALIX_SERVER_HOST", "127.0.0.1"));
            // The setting is read as a long and cast to int; when the key is missing or is not a
            // number, 14600 is used.
            int port = (int)config.GetConfigInteger("TALDALIX_SERVER_PORT", 14600);
            server = new UDP_Connection(address, port, config.GetConfigString("TALDALIX_SERVER_INTERFACE", ""));
            server.PacketReceived += FromServer;
            parser.PacketReceived += (sender, msg) =>
            {
                log.Debug("From TaldaLix {0}: {1}", lastSource, msg.message_name);
                // When Taldalix.GetInstance() gives null, the message is dropped after the log
                // line.
                Taldalix.GetInstance()?.arcsoft.process_packet(msg, lastSource);
            };
            log.Info("TaldaLix server link to {0}:{1}", address, port);
        }

        public static taldalixCommMgr GetInstance()
        {
            lock (_padlock)
            {
                if (_instance == null)
                    _instance = new taldalixCommMgr();
                return _instance;
            }
        }

        public static void Shutdown()
        {
            lock (_padlock)
            {
                _instance?.server.Close();
                _instance = null;
            }
        }

        private void FromServer(IPEndPoint sender, byte[] data)
        {
            // The lock keeps each datagram's bytes and sender together, so two datagrams arriving
            // at once cannot interleave in the parser or swap lastSource.
            lock (parser)
            {
                lastSource = sender.ToString();
                parser.ParseBytes(data);
            }
        }

        public void SendToTaldalix(taldalixMessage message)
        {
            // A null message, or one with no framed packet, is skipped silently.
            if (message?.binMsg == null)
                return;
            log.Trace("To TaldaLix: {0}, {1} bytes", message.MsgType, message.binMsg.Length);
            server.Send(message.binMsg);
        }
    }
}
