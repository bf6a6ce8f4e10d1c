using System;
using System.Text;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;

namespace miriRel
{
    /// <summary>
    /// The platform as the TaldaLix server knows it: its ids, its ArcSoft, what it sends to the
    /// server (messages, registration, state) and to the FMU.
    /// </summary>
    public class Taldalix
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static Taldalix _instance = null;
        private static readonly object _padlock = new object();

        public static string version = "miriRel " + typeof(Taldalix).Assembly.GetName().Version;

        public ArcSoft arcsoft;

        /// <summary>The system id of this platform on the TaldaLix network.</summary>
        public int MySysID;
        /// <summary>The system id miriRel uses towards the FMU, as a GCS would.</summary>
        public int MiriRelGCSId;
        /// <summary>State report periods in milliseconds, over cellular/IP and over satellite.</summary>
        public int cellular_state_interval;
        public int satellite_state_interval;

        // Parses the FMU bytes for ArcSoft (Program keeps its own parsers for the relay).
        private readonly TaldalixParser fmuParser = new TaldalixParser();
        private readonly System.Timers.Timer stateTimer = new System.Timers.Timer();

        private Taldalix(Interface_types interfaceType)
        {
            taldalixConfig config = taldalixConfig.GetInstance();
            MySysID = (int)config.GetConfigInteger("TALDALIX_SYSID", 1);
            MiriRelGCSId = (int)config.GetConfigInteger("MIRIREL_GCS_SYSID", 15);
            cellular_state_interval = (int)config.GetConfigInteger("CELLULAR_STATE_INTERVAL", 1000);
            satellite_state_interval = (int)config.GetConfigInteger("SATELLITE_STATE_INTERVAL", 60000);

            // Without a platform serial no CoT is ever sent.
            Program.atakSerialNumber = config.GetConfigString("TALDALIX_SERIAL_NUMBER");

            arcsoft = new ArcSoft(this);
            fmuParser.PacketReceived += (sender, msg) => arcsoft.process_packet(msg, "apm");

            stateTimer.AutoReset = false;
            stateTimer.Elapsed += StateTimerElapsed;
            stateTimer.Interval = cellular_state_interval;
            stateTimer.Start();
            log.Info("{0}: TaldaLix sysid {1}, GCS id {2}, FMU over {3}", version, MySysID, MiriRelGCSId, interfaceType);
        }

        /// <summary>
        /// The instance, or null before GetInstance(Interface_types) created it and after Shutdown.
        /// </summary>
        public static Taldalix GetInstance()
        {
            lock (_padlock)
            {
                return _instance;
            }
        }

        /// <summary>
        /// Creates the instance on the first call; the interface type only counts for that call.
        /// </summary>
        public static Taldalix GetInstance(Interface_types interfaceType)
        {
            lock (_padlock)
            {
                if (_instance == null)
                    _instance = new Taldalix(interfaceType);
                return _instance;
            }
        }

        public static void Shutdown()
        {
            lock (_padlock)
            {
                if (_instance == null)
                    return;
                _instance.stateTimer.Dispose();
                _instance = null;
            }
        }

        /// <summary>
        /// Sends the state of the vehicle (ArcSoft.get_state_message) to the server, then re-arms
        /// itself with the interval of the link in use.
        /// </summary>
        private void StateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                TaldalixMessage state = arcsoft.get_state_message();
                if (state != null)
                    SendToTaldalix(commMsgTypes.arcState, state.toBytes());
            }
            catch (Exception ex)
            {
                log.Error("Ignoring {0} sending the state. {1}", ex.GetType(), ex.Message);
            }
            finally
            {
                lock (_padlock)
                {
                    if (_instance == this)
                    {
                        int interval = taldalixCommMgr.GetInstance().CurrentCOMMMode == COMM_INTERFACE.SATELLITE
                            ? satellite_state_interval : cellular_state_interval;
                        stateTimer.Interval = Math.Max(interval, 100);
                        stateTimer.Start();
                    }
                }
            }
        }

        public void SendToAPM(byte[] packet)
        {
            Program.WriteDatatoFMU(packet);
        }

        /// <summary>A message to the FMU from miriRel's GCS id.</summary>
        public void SendToAPM(MAVLINK_MSG_ID id, object payload)
        {
            SendToAPM(new TaldalixMessage().GenerateMAVLinkPacket(id, payload, (byte)MiriRelGCSId));
        }

        private void SendToTaldalix(commMsgTypes type, byte[] packet)
        {
            taldalixMessage m = new taldalixMessage(type);
            m.binMsg = packet;
            taldalixCommMgr.GetInstance().SendToTaldalix(m);
        }

        public void SendArcMessage(MAV_SEVERITY severity, string text)
        {
            mavlink_taldalix_message_t msg = new mavlink_taldalix_message_t
            {
                time_usec = Utils.epoch_usec(),
                severity = severity,
                text = text
            };
            byte[] packet = new TaldalixMessage().GenerateMAVLinkPacket(MAVLINK_MSG_ID.TALDALIX_MESSAGE, msg, (byte)MySysID, 0);
            log.Debug("To TaldaLix: {0} {1}", severity, text);
            SendToTaldalix(commMsgTypes.arcMessage, packet);
        }

        public void RegisterWithServer()
        {
            taldalixConfig config = taldalixConfig.GetInstance();
            mavlink_taldalix_comm_registration_t reg = new mavlink_taldalix_comm_registration_t
            {
                micro_hard_id = (uint)config.GetConfigInteger("MICRO_HARD_ID", 0),
                system_type = arcsoft.system_type,
                comm_group_name = FixedBytes(config.GetConfigString("CommGroup", ""), 32),
                serial_number = FixedBytes(config.GetConfigString("TALDALIX_SERIAL_NUMBER", ""), 16),
                callsign = FixedBytes(config.GetConfigString("CALLSIGN", ""), 13)
            };
            byte[] packet = new TaldalixMessage().GenerateMAVLinkPacket(MAVLINK_MSG_ID.TALDALIX_COMM_REGISTRATION, reg, (byte)MySysID, 0);
            log.Info("Registering with the TaldaLix server as {0}", config.GetConfigString("TALDALIX_SERIAL_NUMBER", ""));
            SendToTaldalix(commMsgTypes.arcRegistration, packet);
        }

        /// <summary>
        /// The server assigns this platform its TaldaLix system id, comm group and callsign.
        /// </summary>
        public void configuration(string source, TaldalixMessage msg)
        {
            mavlink_taldalix_comm_group_configuration_t cfg = msg.payload as mavlink_taldalix_comm_group_configuration_t;
            if (cfg == null)
                return;
            taldalixConfig config = taldalixConfig.GetInstance();
            MySysID = cfg.mavlink_id;
            config.appConfig["CommGroup"] = FixedString(cfg.comm_group_name);
            config.appConfig["CALLSIGN"] = FixedString(cfg.callsign);
            log.Info("Configuration from {0}: sysid {1}, comm group {2}, callsign {3}", source, MySysID,
                config.appConfig["CommGroup"], config.appConfig["CALLSIGN"]);
        }

        /// <summary>
        /// Bytes from the FMU (UDP or serial), parsed for ArcSoft with the source "apm".
        /// </summary>
        public void FromFMU(byte[] data)
        {
            lock (fmuParser)
            {
                fmuParser.ParseBytes(data);
            }
        }

        private static byte[] FixedBytes(string text, int length)
        {
            return serialize_array(Encoding.ASCII.GetBytes(text), length, 1);
        }

        private static string FixedString(byte[] bytes)
        {
            return bytes == null ? "" : Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }
    }
}
