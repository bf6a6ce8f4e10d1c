/*
 * Drives a camera gimbal over MAVLink on UDP and reports the gimbal's state upward as a sensor.
 * Outgoing commands are built as COMMAND_LONG packets, either DO_DIGICAM_CONTROL or ROI commands,
 * and each one is sent on both the outbound connection and the listener socket. A 100 ms timer
 * also pushes heartbeat, system time and the vehicle's GPS, position, status, attitude and HUD
 * messages to the gimbal. Incoming bytes from either socket pass through one parser, whose handler
 * keeps the latest v2-extension report of each type in report_buffer. get_sensor_message later
 * decodes those buffered bytes into packed structs and merges them with the locally tracked mode,
 * video and recording state. Initialize creates the sockets, the parser and the timer wiring;
 * ProcessCommand ignores commands until it has succeeded, and StartSensor starts the timer.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;
using NLog.Fluent;
using Timer = System.Timers.Timer;

namespace miriRel
{
    /// <summary>
    /// Keeps two kinds of state side by side: what was last commanded (CurrentMode,
    /// CurrentVideoMode, isRecording, lastManualPosition) and what the gimbal last reported
    /// (report_buffer, mode, orientation). Commanded state changes as soon as a command is issued,
    /// whether or not the gimbal accepts it, because the send helpers log and swallow their own
    /// errors.
    /// </summary>
    public class GimbalSensor : ISensor
    {
        /// <summary>
        /// Static, so every GimbalSensor instance shares this one lock; Initialize and each
        /// heartbeat tick hold it, which keeps the two from interleaving.
        /// </summary>
        static readonly object _padlock = new Object();
        /// <summary>
        /// Read only by serialPort_DataReceived, which passes its bytes to the same parser that the
        /// UDP sockets use.
        /// </summary>
        private System.IO.Ports.SerialPort mySerialPort;
        /// <summary>
        /// Listener created on the gimbal port; it feeds received datagrams to the parser and is
        /// also used to send every outgoing packet, alongside gimbal_out_udp.
        /// </summary>
        private UDPListener gimbal_in_udp;
        /// <summary>
        /// Connection to the configured gimbal address and port on the configured interface; it
        /// stays null until Initialize succeeds, which is why every send goes through ?.
        /// </summary>
        private UDP_Connection gimbal_out_udp;
        /// <summary>
        /// The single parser shared by every inbound path; it turns raw bytes into TaldalixMessage
        /// objects and raises PacketReceived, which Initialize wires to
        /// gimbal_MavlinkPacketReceived.
        /// </summary>
        private TaldalixParser GimbalMavlink;
        /// <summary>
        /// Last ROI target; TrackROI sets it (to null when the data is not a taldalixPosition), and
        /// PTC mode sets it from the home position.
        /// </summary>
        private taldalixPosition lastTargetPosition;
        /// <summary>
        /// Whether the video pipeline is taken to be running; only SetVideoStreamState(bool)
        /// changes it, after a start or stop succeeds, whereas isStreamingVideo holds the requested
        /// state.
        /// </summary>
        private bool _streamingState;
        private bool _recordingState;

        /// <summary>
        /// Byte-for-byte image of the ground-cross report: four packed floats, 16 bytes, filled by
        /// MavlinkParseGndCrsReport. get_sensor_message scales the first three by 1e6 into
        /// integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        public struct GndCrsReport
        {
            public float gndCrsLat;
            public float gndCrsLon;
            public float gndCrsAlt;
            public float gndCrsSlantRange;
        }

        /// <summary>
        /// Packed 74-byte layout: fifteen 4-byte floats (60 bytes), then a 2-byte ushort, a 4-byte
        /// uint and an 8-byte ulong. Pack = 1 prevents padding after the ushort, so the uint sits
        /// at offset 62 and the ulong at offset 66.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 74)]
        public struct IMUReport
        {
            public float roll;
            public float pitch;
            public float x;
            public float y; 
            public float losRateX;
            public float losRateY;
            public float accelX;
            public float accelY;
            public float accelZ;
            public float gyroX;
            public float gyroY;
            public float gyroZ;
            public float compassX;
            public float compassY;
            public float compassZ;
            public ushort timeStamp; // 200hz time since power on in ms
            public uint timeSinceBoot; // exact copy of mavlink timeboot_ms from gimbal_attitude message
            public ulong utcTimeStmap;
        }

        /// <summary>
        /// Packed 36 bytes: six floats (24 bytes), then the uint at offset 24 and the ulong at
        /// offset 28. The layout is sequential, so reordering any field would shift the offset of
        /// every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 36)]
        public struct LosRateReport
        {
            public float losRateX;
            public float losRateY;
            public float roll;
            public float x;
            public float pitch;
            public float y;
            public uint timeSinceBoot;// exact copy of mavlink timeboot_ms from gimbal_attitude message 
            public ulong utcTimeStmap;
        }

        /// <summary>
        /// Thirteen packed floats, 52 bytes; MavlinkParseLosReport copies exactly that many, so
        /// every field is filled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 52)]
        public struct LosReport
        {
            public float los312_x;
            public float los312_y;
            public float los312_z;
            public float upperLeftLat;
            public float upperLeftLon;
            public float upperRightLat;
            public float upperRightLon;
            public float lowerRightLat;
            public float lowerRightLon;
            public float lowerLeftLat;
            public float lowerLeftLon;
            public float losElevation;
            public float losAzimuth;
        }

        /// <summary>
        /// Report ids carried in the v2-extension message_type field. gimbal_MavlinkPacketReceived
        /// stores each report under the decimal string of this number, so SystemReport is read back
        /// as key "0", LosReport as "1" and GndCrsReport as "2"; values 3 and 4 are not defined
        /// here.
        /// </summary>
        private enum MavReportType
        {
            SystemReport = 0,
            LosReport = 1,
            GndCrsReport = 2,
            SnapshotReport = 5,
            SDCardReport = 6,
            VideoReport = 7,
            LosRateReport = 8,
            ObjectDetectionReport = 9,
            IMUReport = 10,
            FireDetectionReport = 11,
            TrackingReport = 12,
            LPRReport = 13,
            ARMarkerReport = 14,
            ParameterReport = 15,
            CarCountReport = 16,
            OGLRReport = 17,
            VMDReport = 18
        };

        /// <summary>
        /// Packed 59-byte system report with these byte offsets: roll, pitch and fov 0–11; six
        /// status bytes 12–17; tracker ROI 18–21; single_yaw_cmd 22; snapshot_busy 26; cpu_temp 27;
        /// camera_ver 31; trip2_ver 35; bit_status 39; status_flags 41; camera_type 42; roll_rate
        /// 43; pitch_rate 47; cam_temp 51; roll_derot_angle 55. MavlinkParseSysReport copies 51
        /// bytes, which fills the fields through pitch_rate and leaves cam_temp and
        /// roll_derot_angle at zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 59)]
        public struct SysReport
        {
            public float roll; // radians sending in degrees
            public float pitch; // radians sending in degrees
            public float fov; // radians sending in degrees
            public byte trackerStatus; // 1  track with subpixel 2  track without subpixel
            public byte recordingStatus; // 0  not recording 1  recording   2  error 
            public byte activeSensor; // 0  unknown/invalid state 1  EO sensor 2  IR sensor 3  silkscreen 4  LRF scope 
            public byte irSensorPolarity; // 0  white hot 1  black hot 
            public byte systemMode; // 1  Auto GRR 2  GRR 3  Stow 4  Pilot 5  STARE 6  Nadir 7  Calibrate
            public byte laserStatus; // 0  off 1  on
            public Int16 trackerROI_x; // 0 to 639
            public Int16 trackerROI_y; // 0 to 511
            public float single_yaw_cmd; // radians
            public byte snapshot_busy; // bit0 - lynxr-nitrox
                                       // bit1 - trip2-nitrox
                                       // else - busy-unknown
            public float cpu_temp; // in C; -99 if not enabled
           
            public float camera_ver;
            public Int32 trip2_ver;
            public UInt16 bit_status; // bitwise mapping
            public byte status_flags; // bitwise mapping
            public byte camera_type; // 0: Unknown, 1: Lynxr, 2: Lynxr+, 3: Lynxm, 4: Lynxm+
            public float roll_rate; // radians per second
            public float pitch_rate; // radians per second
            public float cam_temp; // in C;  -99 if not enabled
            public float roll_derot_angle; // radians sending in degrees
        }

        // Private attributes
        Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// AutoReset is false, so the timer fires once each time it is enabled.
        /// send_gimbal_heartbeat re-arms it in its finally block, so the period is 100 ms plus the
        /// handler's run time and ticks never overlap.
        /// </summary>
        private System.Timers.Timer MavlinkHeartbeatTimer = new System.Timers.Timer();
       
        // Public attributes

        public MAV_MOUNT_MODE mode { get; private set; }
        /// <summary>
        /// Latest mount orientation and, above, mount mode received from the gimbal; only
        /// gimbal_MavlinkPacketReceived writes them.
        /// </summary>
        public mavlink_mount_orientation_t orientation { get; private set; }
        public Dictionary<string, ParamValues> ArduParams = new Dictionary<string, ParamValues>();
        /// <summary>
        /// MAVLink target_system used in every DIGICAM_CONTROL and ROI command sent to the gimbal.
        /// </summary>
        private int gimbal_system_id = 1;
        /// <summary>
        /// Commanded pointing mode, reported as pointing_mode. It starts as stowed, and only
        /// set_gimbal_mode and set_ROI change it; nothing the gimbal reports does.
        /// </summary>
        public SENSOR_CAMERAGIMBAL_MODE_FLAG CurrentMode { get; private set; } = SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_STOWED;
        public SENSOR_CAMERAGIMBAL_VIDEO_FLAG CurrentVideoMode { get; private set; } = SENSOR_CAMERAGIMBAL_VIDEO_FLAG.SENSOR_CAMERAGIMBAL_VIDEO_EO;
        /// <summary>
        /// Gimbal-side system mode. set_gimbal_mode sets it locally, and the system report's
        /// systemMode byte overwrites it whenever such a report is buffered.
        /// </summary>
        public NvSystemModes CurrentCameraMode { get; private set; } 
        /// <summary>
        /// Latest whole v2-extension message per report type, keyed by the type number as a string.
        /// The parser's event thread writes it, while get_sensor_message and point_gimbal read it,
        /// hence the concurrent dictionary. Each new report of a type replaces the one before.
        /// </summary>
        public ConcurrentDictionary<string, TaldalixMessage> report_buffer;
        /// <summary>
        /// Counts heartbeat ticks; every fifth tick sends the heartbeat and the system time. In the
        /// default unchecked context it wraps on overflow instead of throwing.
        /// </summary>
        private uint heartbeat_index;
        /// <summary>
        /// Pan, pitch and FOV that the manual controls step from; the adjust and point calls change
        /// it, and each get_sensor_message call refreshes it from the system report.
        /// </summary>
        private CameraGimbalSensor_Position lastManualPosition = new CameraGimbalSensor_Position();
        /// <summary>
        /// Requested streaming state; the pipeline follows it only when the internet and
        /// cell-temperature flags also allow it (see SetVideoStreamState).
        /// </summary>
        public bool isStreamingVideo { get; private set; } = false;
        /// <summary>
        /// Recording state as last commanded through set_gimbal_record, the only place that changes
        /// it. A recording the gimbal reports on its own therefore appears in the outgoing message
        /// but not here.
        /// </summary>
        public bool isRecording { get; private set; } = false;

        /// <summary>
        /// Both flags start true, so a start request begins streaming at once unless
        /// InternetCommOff has been received.
        /// </summary>
        private bool _internetConnected = true;
        private bool _cellTempOk = true;

        /// <summary>
        /// Sets the packet and message type names the base sensor uses, then requires a serial
        /// number from config. The three ARC parameters start at 0; get_sensor_param reads them and
        /// process_param_message writes them.
        /// </summary>
        public GimbalSensor(int componentId) : base(componentId, SensorType.CameraGimbal)
        {
            report_buffer = new ConcurrentDictionary<string, TaldalixMessage>();
            ParamPacketType = "TALDALIX_PARAM_SENSOR_CAMERAGIMBAL";
            StatusPacketType = "TALDALIX_SENSOR_CAMERAGIMBAL";
            StateMsgType = commMsgTypes.sensorCameraGimbal_State;
            UpdateParamMsgType = commMsgTypes.sensorCameraGimbal_ParamUpdate;

            // A value equal to the default "EMPTY" counts as no serial number and stops
            // construction with an exception.
            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_CameraGimbal", "EMPTY");
            if (SerialNumber.Equals("EMPTY"))
            {
                log.Error("CameraGimbalSensor missing serial number!");
                throw new Exception("CameraGimbalSensor missing serial number!");
            }

            // Added Control parameters for ARC Sensor
            ParamDictionary.Add("AUTO_ACQUIRE", new ParamValues("AUTO_ACQUIRE", 0, default(MAV_PARAM_TYPE), 0, true, 0));
            ParamDictionary.Add("AUTO_UPLOAD", new ParamValues("AUTO_UPLOAD", 0, default(MAV_PARAM_TYPE), 0, true, 0));
            ParamDictionary.Add("IMAGE_DIST", new ParamValues("IMAGE_DIST", 0, default(MAV_PARAM_TYPE), 0, true, 0));
        }

        /// <summary>
        /// Runs under the shared lock. If base.Initialize returns false, the call is treated as a
        /// repeat and nothing is created. On success it parses the gimbal address, wires the
        /// parser, opens the outbound connection and the listener on the same port, and prepares
        /// the heartbeat timer without starting it. Any exception is logged and false is returned
        /// without this method setting Initialized.
        /// </summary>
        public override bool Initialize()
        {
            lock (_padlock)
            {
                if (!base.Initialize())
                {
                    log.Warn("Initialize called twice!");
                    return false;
                }

                try
                {
                    String ip = taldalixConfig.GetInstance().GetConfigString("CameraGimbal_Address", "172.20.157.68");
                    // IPEndPoint.Parse accepts an address with or without a port; only the address
                    // is kept, and the port comes from the GimbalPort setting.
                    IPAddress addrGimbal = IPEndPoint.Parse(ip).Address;

                    GimbalMavlink = new TaldalixParser();
                    GimbalMavlink.PacketReceived += gimbal_MavlinkPacketReceived;

                    int port = (int)taldalixConfig.GetInstance().GetConfigInteger("GimbalPort", 10024);
                    log.Debug("Opening port for GIMBAL data at {0}:{1}", ip, port);
                    string iface = taldalixConfig.GetInstance().GetConfigString("CameraGimbal_Interface", "eth0");
                    // Both sockets pass their datagrams to the same handler, which feeds the
                    // single parser, so packets from either path reach report_buffer the same way.
                    gimbal_out_udp = new UDP_Connection(addrGimbal, port, iface);
                    gimbal_out_udp.PacketReceived += gimbal_UDPMavlinkPacketReceived;

                    gimbal_in_udp = new UDPListener(port);
                    gimbal_in_udp.PacketReceived += gimbal_UDPMavlinkPacketReceived;

                    // The timer stays disabled here; StartSensor enables it, and each tick re-arms
                    // it while Initialized is true.
                    MavlinkHeartbeatTimer.Interval = 100; // ms
                    MavlinkHeartbeatTimer.Elapsed += send_gimbal_heartbeat;
                    MavlinkHeartbeatTimer.Enabled = false;
                    MavlinkHeartbeatTimer.AutoReset = false;

                    Initialized = true;
                    return Initialized;
                }
                catch (Exception e)
                {
                    log.Error("Ignoring Unhandled {0} in Initialize. {1}", e.GetType(), e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists the commands that ProcessCommand acts on; its switch handles exactly these twelve.
        /// </summary>
        public override List<SensorCommands> SupportedCommands()
        {
            return new List<SensorCommands>() { SensorCommands.TrackROI, 
                SensorCommands.TakePicture, 
                SensorCommands.PanLeft, 
                SensorCommands.PanRight, 
                SensorCommands.PitchUp, 
                SensorCommands.PitchDown, 
                SensorCommands.ZoomIn, 
                SensorCommands.ZoomOut, 
                SensorCommands.InternetCommOff,
                SensorCommands.InternetCommOn,
                SensorCommands.StartLiveVideo,
                SensorCommands.StopLiveVideo
            };
        }
        /// <summary>
        /// Ignores every command until Initialize has succeeded. Pan and pitch commands step
        /// lastManualPosition by one unit and re-enter manual mode, which re-sends both angles and
        /// the FOV. Zoom commands step only the third value and send just Set_FOV. The four video
        /// and internet commands each change one flag and let SetVideoStreamState decide whether
        /// the pipeline starts or stops.
        /// </summary>
        public override void ProcessCommand(SensorCommands cmd, Object data = null)
        {
            if (!Initialized)
            {
                log.Warn("{0} ignored, payload not initialized.", cmd.ToString());
                return;
            }

            switch (cmd)
            {
                // If data is not a taldalixPosition, the position becomes null and set_ROI sends
                // ROI_NONE, switching to manual mode.
                case SensorCommands.TrackROI:
                    lastTargetPosition = data as taldalixPosition;
                    set_ROI(data as taldalixPosition);
                    break;
                case SensorCommands.TakePicture:
                    // A boxed float is sent as the snapshot parameter; any other data (the FMU's
                    // taldalixImagePosition, null) sends 0, as set_gimbal_record does.
                    float param = data is float f ? f : 0;
                    DoCameraCmd(NvCommands.Take_Snapshot, param);
                    break;
                case SensorCommands.PanLeft:
                    // The three arguments step the first, second and third value of the stored
                    // position. set_gimbal_mode(MANUAL) then sends the stored pitch and pan plus
                    // the FOV, so each press produces two packets.
                    lastManualPosition.adjust_gimbal_position(-1, 0, 0);
                    set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
                    break;
                case SensorCommands.PanRight:
                    lastManualPosition.adjust_gimbal_position(1, 0, 0);
                    set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
                    break;
                case SensorCommands.PitchUp:
                    lastManualPosition.adjust_gimbal_position(0, 1, 0);
                    set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
                    break;
                case SensorCommands.PitchDown:
                    lastManualPosition.adjust_gimbal_position(0, -1, 0);
                    set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
                    break;
                case SensorCommands.ZoomIn:
                    lastManualPosition.adjust_gimbal_position(0, 0, 1);
                    DoCameraCmd(NvCommands.Set_FOV, lastManualPosition.FOV);
                    break;
                case SensorCommands.ZoomOut:
                    lastManualPosition.adjust_gimbal_position(0, 0, -1);
                    DoCameraCmd(NvCommands.Set_FOV, lastManualPosition.FOV);
                    break;
                // Each of these changes a single flag; SetVideoStreamState() then compares
                // requested, permitted and actual state and issues at most one start or stop.
                case SensorCommands.InternetCommOff: _internetConnected = false; SetVideoStreamState(); break;
                case SensorCommands.InternetCommOn: _internetConnected = true; SetVideoStreamState(); break;
                case SensorCommands.StartLiveVideo: isStreamingVideo = true; SetVideoStreamState(); break;
                case SensorCommands.StopLiveVideo: isStreamingVideo = false; SetVideoStreamState(); break;

            }
        }

        /// <summary>
        /// StopSensor errors are logged and swallowed, and Initialized is cleared either way, so
        /// the heartbeat handler does not re-arm the timer after its next run.
        /// </summary>
        public override void Shutdown()
        {
            try
            {
                StopSensor();
            } catch (Exception e) {
                log.Error("Ignoring Unhandled {0} in Shutdown. {1}", e.GetType(), e.Message);
            }
            finally
            {
                Initialized = false;
            }
        }
        /// <summary>
        /// Sends three commands in order (forward pointing mode, FOV 65, the EO sensor) and then
        /// enables the timer. The first heartbeat goes out on the fifth tick, about 500 ms later.
        /// </summary>
        public override void StartSensor()
        {
            set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_FORWARD);
            // The FOV goes straight through DoCameraCmd and lastManualPosition is not updated
            // here, so a later manual move sends whatever FOV that position holds.
            DoCameraCmd(NvCommands.Set_FOV, 65);
            set_gimbal_videomode(SENSOR_CAMERAGIMBAL_VIDEO_FLAG.SENSOR_CAMERAGIMBAL_VIDEO_EO);
            MavlinkHeartbeatTimer.Enabled = true;
        }
        /// <summary>
        /// Stops the timer, stows the gimbal and clears the streaming request, which stops the
        /// pipeline if it was running.
        /// </summary>
        public override void StopSensor()
        {
            MavlinkHeartbeatTimer.Enabled = false;
            set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_STOWED);
            isStreamingVideo = false;
            SetVideoStreamState();
        }
        public override bool IsShutdown()
        {
            return (!Initialized);
        }

        /// <summary>
        /// Builds the periodic status message. It reads the latest buffered system, LOS and
        /// ground-cross reports and starts the payload from local state. Report data then overrides
        /// the recording flag and fills the ground-cross fields. Returns null when the parameter
        /// hash is null or when any exception other than overflow occurs.
        /// </summary>
        public override TaldalixMessage get_sensor_message()
        {
            try
            {
                SensorManager sm = SensorManager.GetInstance();
                SysReport sRpt = new();
                bool sysRptMissing = false;
                GndCrsReport gndRpt= new();
                bool gndRptMissing = false;
                LosReport losRpt = new();

                // When no system report has arrived, sRpt stays all zero. The camera mode is then
                // left as it is, and is_recording keeps the locally tracked isRecording.
                if (report_buffer.ContainsKey("0"))
                {
                    // The stored message is turned back into bytes and decoded from a fixed
                    // offset, so a packet shorter than the parser needs throws and the whole call
                    // returns null.
                    MavlinkParseSysReport(report_buffer["0"].toBytes(), ref sRpt);
                }
                else
                {
                    // With no system report, the zeroed sRpt is still passed to
                    // lastManualPosition.UpdatePosition below.
                    sysRptMissing = true;
                }

                if (report_buffer.ContainsKey("1"))
                {
                    MavlinkParseLosReport(report_buffer["1"].toBytes(), ref losRpt);
                }

                if (report_buffer.ContainsKey("2"))
                {
                    MavlinkParseGndCrsReport(report_buffer["2"].toBytes(), ref gndRpt);
                }
                else
                {
                    gndRptMissing= true;
                }


                // flags is always COMMUNICATING plus INITIALIZED and camera_flags always PAN plus
                // ZOOM. The serial number is padded with NULs to 24 characters; a longer one
                // passes through untrimmed.
                mavlink_taldalix_sensor_cameragimbal_t payload = new mavlink_taldalix_sensor_cameragimbal_t
                {
                    flags = TALDALIX_SENSOR_FLAG.COMMUNICATING | TALDALIX_SENSOR_FLAG.INITIALIZED,
                    serial_num = System.Text.Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sm.GetCommandSequence(),
                    time_usec = Utils.epoch_usec(),

                    camera_flags = SENSOR_CAMERA_FLAG.PAN | SENSOR_CAMERA_FLAG.ZOOM,
                    camera_id = 0, cycle_count = 0,
                    is_recording = (byte)(isRecording ? 1 : 0),
                    pointing_mode = CurrentMode,
                    video_mode = CurrentVideoMode,
                    streaming = (byte)(isStreamingVideo ? 1 : 0)
                };

                try
                {
                    // Only a received report sets the camera mode.
                    if (!sysRptMissing)
                        CurrentCameraMode = (NvSystemModes)sRpt.systemMode;
                    // Update last manual Position
                    lastManualPosition.UpdatePosition(sRpt, CurrentMode);
                   
                    // Check recording status
                    if (!sysRptMissing)
                    {
                        // Only the low four bits carry the status: 0x01 and 0x21 both mean
                        // recording, while 0 and 2 report not recording.
                        byte recordingStatus = (byte)(sRpt.recordingStatus & 0x0F);
                        payload.is_recording = (byte)(recordingStatus == 1 ? 1 : 0);
                    }

                    // Ground cross info
                    if (!gndRptMissing) { 
                        // Converts degrees to integer millionths, so 47.5 becomes 47500000.
                        // Convert.ToInt32 throws OverflowException past int.MaxValue, and the
                        // altitude, also scaled by 1e6, fits only below about 2147.48. A larger
                        // altitude leaves ground_cross_altitude_msl at 0, while the latitude and
                        // longitude, assigned first, are kept.
                        payload.ground_cross_latitude = Convert.ToInt32( Math.Round(gndRpt.gndCrsLat * 1e6));
                        payload.ground_cross_longitude = Convert.ToInt32( Math.Round(gndRpt.gndCrsLon * 1e6));
                        payload.ground_cross_altitude_msl = Convert.ToInt32(Math.Round(gndRpt.gndCrsAlt * 1e6));
                    }
                }
                catch (OverflowException)
                {
                }

                payload.param_hash = ParameterHash();
                // A null hash is logged and the message is skipped.
                if (payload.param_hash == null)
                {
                    log.Warn("Invalid Param hash for GimbalSensor, skipping sensor message");
                    return null;
                }

                // component_id is the constructor's componentId cast to a byte; system_id comes
                // from SensorManager.
                return new()
                {
                    component_id = (byte)ComponentId,
                    payload = payload,
                    system_id = sm.GetSysID(),
                    message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERAGIMBAL
                };
            }
            catch (Exception e)
            {
                log.Error("Ignoring Unhandled {0} in get_sensor_message(). {1}", e.GetType(), e.Message);
                return null;
            }
        }
        /// <summary>
        /// Packs the serial number and the three ARC parameters into a PARAM packet. Values are
        /// cast straight to sbyte and byte; the 0/1 mapping in process_param_message keeps both
        /// flags in range, and IMAGE_DIST holds whatever byte was last received.
        /// </summary>
        public override byte[] get_sensor_param()
        {
            try
            {
                SensorManager sm = SensorManager.GetInstance();
                TaldalixMessage msg = new TaldalixMessage();
                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERAGIMBAL, new mavlink_taldalix_param_sensor_cameragimbal_t
                {
                    command_sequence = sm.GetCommandSequence(),
                    target_system = sm.GetSysID(),
                    target_component = (byte)ComponentId,

                    // store serial number as ascii
                    serial_num = System.Text.Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),

                    auto_acquire = (sbyte)ParamDictionary["AUTO_ACQUIRE"].value,
                    auto_upload = (sbyte)ParamDictionary["AUTO_UPLOAD"].value,
                    image_dist = (byte)ParamDictionary["IMAGE_DIST"].value
                }, sm.GetSysID(), 0, -1);
            }
            catch (Exception e)
            {
                log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", e.GetType(), e.Message);
                return null;
            }

        }

        /// <summary>
        /// Accepts only the camera-gimbal param message; anything else, null included, is ignored.
        /// Any positive auto_upload or auto_acquire becomes 1, and zero or negative becomes 0, so
        /// -3 maps to 0. image_dist is stored unchanged.
        /// </summary>
        public override void process_param_message(Object arc_params_msg)
        {
            mavlink_taldalix_param_sensor_cameragimbal_t param = arc_params_msg as mavlink_taldalix_param_sensor_cameragimbal_t;
            if (param != null)
            {
                ParamDictionary["AUTO_UPLOAD"].value = param.auto_upload > 0 ? 1 : 0;
                ParamDictionary["IMAGE_DIST"].value = param.image_dist;
                ParamDictionary["AUTO_ACQUIRE"].value = param.auto_acquire > 0 ? 1 : 0;
            }
        }

        /// <summary>
        /// Sends on the outbound connection only, whereas the command helpers send on both sockets;
        /// it does nothing before Initialize.
        /// </summary>
        public void sendUDP(byte[] bytes)
        {
            gimbal_out_udp?.Send(bytes);
        }
        
        /// <summary>
        /// Relays a message from elsewhere to the gimbal, unchanged, on both sockets. The JSON
        /// argument for the debug log is built on every call, and any failure is logged and
        /// dropped.
        /// </summary>
        public void ForwardTaldalixMessage(TaldalixMessage msg) {
            try {
                log.Debug("Forwarding {0} msg to CameraGimbal system_id:{1} component_id:{2}", msg.message_name, msg.system_id, msg.component_id);
                log.Debug("JSON Msg: {0}", msg.toJson());
                byte[] bytes = msg.toBytes();
                gimbal_in_udp?.Send(bytes);
                gimbal_out_udp?.Send(bytes);
            } catch (Exception e) {
                log.Error("Ignoring {0} in ForwardTaldalixMessage. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Reconciles the request isStreamingVideo and the permit flags _internetConnected and
        /// _cellTempOk with the pipeline. A start occurs when streaming is requested, permitted and
        /// not yet running; a stop occurs when it is running but no longer requested or permitted.
        /// Example: a start request while the internet flag is false does nothing, and the pipeline
        /// starts only when InternetCommOn calls this again.
        /// </summary>
        private void SetVideoStreamState()
        {
            if (isStreamingVideo)
            {
                if (_streamingState)
                {
                    // if we are streaming and conditions that allow video streaming are not true
                    // turn off gstreamer pipeline
                    if (!_cellTempOk || !_internetConnected)
                    {
                        SetVideoStreamState(false);
                    }
                }
                else
                {
                    // if we are not in streaming state and conditions are ok
                    // turn on gstreamer pipeline
                    if (_cellTempOk && _internetConnected)
                    {
                        SetVideoStreamState(true);
                    }
                }
            }
            else
            {
                if (_streamingState)
                {
                    SetVideoStreamState(false);
                }
            }
        }
        /// <summary>
        /// Returns at once when the state already matches, so repeated calls launch at most one
        /// process per change. On Linux it starts gst-client without waiting for it to exit, so
        /// _streamingState records that the command was launched rather than that the pipeline
        /// changed; on other systems it only logs. If Process.Start throws, the state is unchanged
        /// and the next call tries again.
        /// </summary>
        private void SetVideoStreamState(bool new_state)
        {
            if (new_state == _streamingState)
                return;

            try
            {
                if (OperatingSystem.IsLinux() == true)
                {
                    string args = new_state ? "pipeline_play server" : "pipeline_stop server";
                    ProcessStartInfo cmdline = new ProcessStartInfo("/usr/local/bin/gst-client", args);
                    log.Debug("SetVideoState Cmd:" + cmdline.FileName + " " + string.Join(" ", cmdline.ArgumentList));
                    Process.Start(cmdline);
                }
                else
                {
                    log.Info("Turning {0} video streaming.", new_state ? "ON" : "OFF");
                }
                _streamingState = new_state;
            }
            catch (Exception e)
            {
                log.Error("Ignoring Unhandled {0} in SetVideoStreamState. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per timer tick, under the shared lock. Every fifth
        /// tick it sends HEARTBEAT and SYSTEM_TIME. Every tick it forwards whichever of
        /// GPS_RAW_INT, GLOBAL_POSITION_INT, SYS_STATUS, ATTITUDE and VFR_HUD the vehicle system
        /// currently holds, each on both sockets. Errors are logged, and the finally block re-arms
        /// the timer only while Initialized is true.
        /// </summary>
        private void send_gimbal_heartbeat(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                lock (_padlock)
                {
                    TaldalixMessage msg = new TaldalixMessage();
                    // send heartbeat every 500ms
                    if (++heartbeat_index % 5 == 0)
                    {
                        // The counter starts at 0 and is pre-incremented, so ticks 5, 10, 15 and
                        // so on send the heartbeat, about every 500 ms.
                        byte[] heatbeat = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.HEARTBEAT, new mavlink_heartbeat_t
                        {
                            custom_mode = msg.component_id,
                            type = MAV_TYPE.GENERIC,
                            autopilot = MAV_AUTOPILOT.ARDUPILOTMEGA,
                            base_mode = (MAV_MODE_FLAG)0,
                            system_status = MAV_STATE.UNINIT,
                            mavlink_version = 0
                        }, 1, 1);
                        gimbal_in_udp?.Send(heatbeat);
                        gimbal_out_udp?.Send(heatbeat);

                        // time_boot_ms is sent as 0; only the Unix time in microseconds carries a
                        // value.
                        byte[] systime = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.SYSTEM_TIME, new mavlink_system_time_t
                        {
                            time_boot_ms = 0,
                            time_unix_usec = Utils.epoch_usec(),
                        }, 1, 1);
                        gimbal_in_udp?.Send(systime);
                        gimbal_out_udp?.Send(systime);

                    }

                    // send sensor data to gimbal for DAZ and boresight info
                    ArcSystem arc_system = Taldalix.GetInstance().arcsoft.arc_system;
                    // When arc_system is null, only the heartbeat part above runs. Each telemetry
                    // type is sent only if get_message returns one, so missing types are skipped
                    // without error.
                    if (arc_system != null) {
                        mavlink_gps_raw_int_t gps_raw = arc_system.get_message(typeof(mavlink_gps_raw_int_t)) as mavlink_gps_raw_int_t;
                        if (gps_raw != null) {
                            byte[] gpsraw = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.GPS_RAW_INT, gps_raw, 1, 1);
                            gimbal_in_udp?.Send(gpsraw);
                            gimbal_out_udp?.Send(gpsraw);
                        }

                        mavlink_global_position_int_t g_location = arc_system.get_message(typeof(mavlink_global_position_int_t)) as mavlink_global_position_int_t;
                        if (g_location != null) {
                            byte[] globalloc = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.GLOBAL_POSITION_INT, g_location, 1, 1);
                            gimbal_in_udp?.Send(globalloc);
                            gimbal_out_udp?.Send(globalloc);
                        }

                        mavlink_sys_status_t sys_status = arc_system.get_message(typeof(mavlink_sys_status_t)) as mavlink_sys_status_t;
                        if (sys_status != null) {
                            byte[] sysstatus = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.SYS_STATUS, sys_status, 1, 1);
                            gimbal_in_udp?.Send(sysstatus);
                            gimbal_out_udp?.Send(sysstatus);
                        }

                        mavlink_attitude_t attitude = arc_system.get_message(typeof(mavlink_attitude_t)) as mavlink_attitude_t;
                        if (attitude != null) {
                            byte[] att = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.ATTITUDE, attitude, 1, 1);
                            gimbal_in_udp?.Send(att);
                            gimbal_out_udp?.Send(att);
                        }

                        mavlink_vfr_hud_t vfr_hud = arc_system.get_message(typeof(mavlink_vfr_hud_t)) as mavlink_vfr_hud_t;
                        if (vfr_hud != null) {
                            byte[] vfrhud = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.VFR_HUD, vfr_hud, 1, 0);
                            gimbal_in_udp?.Send(vfrhud);
                            gimbal_out_udp?.Send(vfrhud);
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                log.Error("Ignoring {0} in send_gimbal_heartbeat. {1}", ex.GetType(), ex.Message);
            }
            finally
            {
                // Re-arms the single-shot timer after every tick, even one that threw, as long as
                // Initialized is still true; Shutdown clearing it ends the cycle.
                MavlinkHeartbeatTimer.Enabled = Initialized;
            }
        }

        /// <summary>
        /// Equivalent to set_gimbal_mode(STOWED).
        /// </summary>
        public void retract_gimbal()
        {
            set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_STOWED);
        }

        /// <summary>
        /// Maps each pointing mode to a DIGICAM_CONTROL command (or, for manual and PTC, to
        /// position or ROI commands), records the matching camera mode, then stores new_mode as
        /// CurrentMode. Unlisted modes return before CurrentMode changes. SendDigiCamCtrlMsg
        /// swallows its own failures, so the mode is recorded whether or not the packet went out.
        /// </summary>
        public void set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG new_mode)
        {
            try
            {
                log.Debug("Sending Set_System_Mode: {0}", new_mode.ToString());
                switch (new_mode)
                {
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_GRR:
                        SendDigiCamCtrlMsg( /*os_cmd*/ 0 /* value for system_mode command*/, /*os_p1*/ 6 /*NvSystemModes.GRR*/, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        CurrentCameraMode = NvSystemModes.GRR;
                        break;
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_STOWED:
                        SendDigiCamCtrlMsg( /*os_cmd*/ 0 /* value for system_mode command*/, /*os_p1*/ 0 /*NvSystemModes.Stow*/, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        CurrentCameraMode = NvSystemModes.Stow;
                        break;
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_FORWARD:
                        // Set to -20° because the NV-Gimbal-Control application takes "vreq_noseDown" and sets "bias_N" to:
                        //      bias_N = vreq_noseDown - 46
                        // This will bring us back to the original -66° that was used in the NV Gimbal UI. So we'll set to a value of -20° -46° = -66°
                        // Bring the roll to 26°, since that's what the NV Gimbal UI also used
                        SendDigiCamCtrlMsg( /*os_cmd*/ 26, /*os_p1*/ -20, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        // Records Pilot as the camera mode, while CurrentMode becomes FORWARD
                        // after the switch.
                        CurrentCameraMode = NvSystemModes.Pilot;
                        break;
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_NADIR:
                        CurrentCameraMode = NvSystemModes.Nadir;
                        SendDigiCamCtrlMsg( /*os_cmd*/ 0, /*os_p1*/ 9, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL:

                        // CurrentMode is set before point_gimbal, so a failed send still records
                        // the mode as manual.
                        CurrentMode = SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL;
                        // point_gimbal sends the stored pitch and pan, then the FOV; CurrentMode
                        // is assigned MANUAL again after the switch.
                        point_gimbal(lastManualPosition);
                        break;
                    case SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_PTC:
                        CurrentCameraMode = NvSystemModes.PTC;

                        // Update lastTargetPosition
                        mavlink_home_position_t homePosition =Taldalix.GetInstance().arcsoft?.arc_system?.get_message(typeof(mavlink_home_position_t)) as mavlink_home_position_t;
                        // Without a stored home position no ROI is sent, yet CurrentMode still
                        // becomes PTC below. With one, set_ROI sends its location and itself sets
                        // CurrentMode to PTC.
                        if (homePosition != null){
                            taldalixPosition home = new taldalixPosition(homePosition);
                            lastTargetPosition = home;
                            set_ROI(lastTargetPosition);
                        }
                        break;
                    default:
                        return;
                }

                CurrentMode = new_mode;
            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in set_gimbal_mode. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Sends one command per video mode: Set_Sensor with 0 for EO or 1 for thermal, and command
        /// 57 with 0, 4, 4 for picture-in-picture. CurrentVideoMode changes only for these three
        /// modes, even when the send itself fails.
        /// </summary>
        public void set_gimbal_videomode(SENSOR_CAMERAGIMBAL_VIDEO_FLAG new_mode)
        {
            try
            {
                log.Debug("New Video Mode requested: {0}", new_mode.ToString());
                switch (new_mode)
                {
                    case SENSOR_CAMERAGIMBAL_VIDEO_FLAG.SENSOR_CAMERAGIMBAL_VIDEO_EO:
                        SendDigiCamCtrlMsg( /*os_cmd*/ (float)NvCommands.Set_Sensor /* value lw_eo_ir */, /*os_p1*/ 0 /*value for EO*/, /*os_p2*/  0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case SENSOR_CAMERAGIMBAL_VIDEO_FLAG.SENSOR_CAMERAGIMBAL_VIDEO_PIP:
                        SendDigiCamCtrlMsg( /*os_cmd*/ 57, /*os_p1*/ 0, /*os_p2*/  4, /*os_p3*/ 4, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case SENSOR_CAMERAGIMBAL_VIDEO_FLAG.SENSOR_CAMERAGIMBAL_VIDEO_THERMAL:
                        SendDigiCamCtrlMsg( /*os_cmd*/ (float)NvCommands.Set_Sensor /* value lw_eo_ir */, /*os_p1*/ 1 /*value for IR*/, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    default:
                        return;
                }
                
                CurrentVideoMode = new_mode;
            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in set_gimbal_videomode. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// A snapshot request takes priority: with snapshot_cmd 1, the recording arguments are
        /// ignored for that call. Recording commands go out only on a change of the tracked state,
        /// so recording_mode 1 while isRecording is already true sends nothing, and values other
        /// than 0 and 1 send nothing either.
        /// </summary>
        public void set_gimbal_record(int recording_mode, int snapshot_cmd)
        {
            try
            {
                log.Debug("set_gimbal_record: recording_mode:{0} snapshot_cmd:{1} isRecording:{2}", recording_mode, snapshot_cmd, isRecording.ToString());

                // Manually take snapshot
                if (snapshot_cmd == 1)
                {
                    DoCameraCmd(NvCommands.Take_Snapshot, 0);
                }
                else if (recording_mode == 1 && !isRecording)
                {
                    // isRecording is set before the command, so it changes even when the send
                    // fails inside DoCameraCmd.
                    isRecording = true;
                    DoCameraCmd(NvCommands.Set_Rec_State, 1);
                }
                else if (recording_mode == 0 && isRecording)
                {
                    isRecording = false;
                    DoCameraCmd(NvCommands.Set_Rec_State, 0);
                }
            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in set_gimbal_record. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Sends two packets: a command with os_cmd 0 and p1 4 that carries Pitch in p2 and Pan in
        /// p3, then Set_FOV with the stored FOV. It has no error handling of its own; both of its
        /// callers catch.
        /// </summary>
        private void point_gimbal(CameraGimbalSensor_Position newPosition)
        {
            log.Debug("SettingGimbal Position to {0}", newPosition.ToString());

            // A buffered system packet shorter than 63 bytes makes ByteArrayToStructure throw
            // ArgumentException here, which reaches the caller's handler before any position is
            // sent.
            SysReport SReport = new SysReport();
            // Parsed only when a system report is buffered. The parsed report is not used
            // afterwards.
            if (report_buffer.ContainsKey("0"))
                MavlinkParseSysReport(report_buffer["0"].toBytes(), ref SReport);

            // Update pitch and yaw
            SendDigiCamCtrlMsg(0, 4, newPosition.Pitch, newPosition.Pan, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);

            // Update FOV
            DoCameraCmd(NvCommands.Set_FOV, newPosition.FOV);
        }

        /// <summary>
        /// Always sends a start request (p1 1) with the target field 0. Picture-in-picture in
        /// set_gimbal_videomode uses the same command number with different parameters.
        /// </summary>
        public void set_stream_mode()
        {
            log.Debug("Sending Stream_Control message");
            float os_p1 = 1; // 0 = stop streaming  1 = start streaming  

            float os_p2 = 0; // bits  0-23: 16777215 is streaming target id
                                   // bits 24-31: 0 is ip streaming command
                                   //             1 is atsc streaming command
            float os_p3 = 0; // not used  

            SendDigiCamCtrlMsg(/*os_cmd*/ 57, os_p1, os_p2, os_p3, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
        }

        /// <summary>
        /// The five supported commands are sent the same way, with the command's numeric value in
        /// os_cmd and param0 in p1. Any other NvCommands value is logged as unsupported and nothing
        /// is sent.
        /// </summary>
        public void DoCameraCmd(NvCommands aCmd, float param0 = 0)
        {
            try
            {
                log.Debug("Sending DoCameraCmd message {0} {1}", aCmd.ToString(), param0);

                switch (aCmd)
                {
                    case NvCommands.Take_Snapshot:
                        SendDigiCamCtrlMsg(/*os_cmd*/ (float)aCmd, param0, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case NvCommands.Set_Sensor:
                        SendDigiCamCtrlMsg(/*os_cmd*/ (float)aCmd, param0, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case NvCommands.Set_FOV:
                        SendDigiCamCtrlMsg(/*os_cmd*/ (float)aCmd, param0, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case NvCommands.Set_Laser:
                        SendDigiCamCtrlMsg(/*os_cmd*/ (float)aCmd, param0, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    case NvCommands.Set_Rec_State:
                        SendDigiCamCtrlMsg(/*os_cmd*/ (float)aCmd, param0, /*os_p2*/ 0, /*os_p3*/ 0, /*os_p4*/ 0, /*os_p5*/ 0, /*os_p6*/ 0);
                        break;
                    default: 
                        log.Warn("Command not supported."); 
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in DoCameraCmd. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Replaces the stored manual position with absolute values and sends it without changing
        /// CurrentMode; set_gimbal_mode(MANUAL) is the path that also records manual mode.
        /// </summary>
        public void point_gimbal(float gimbal_roll_value, float gimbal_pitch_value,float fov)
        {
            try
            {
                log.Debug("Sending Set_Gimbal message  to {0},{1},{2}", gimbal_roll_value, gimbal_pitch_value, fov);
                lastManualPosition.set_gimbal_position(gimbal_roll_value,gimbal_pitch_value, fov);
                point_gimbal(lastManualPosition);

            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in point_gimbal. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Steps the stored position, then sends only what the step affects. With roll and pitch
        /// both 0, only Set_FOV is sent; otherwise the gimbal switches to manual mode, which
        /// re-sends pitch, pan and FOV. Example: (0, 0, 1) sends one FOV packet, while (1, 0, 0)
        /// sends a position packet and a FOV packet.
        /// </summary>
        public void adjust_gimbal_position(Int32 RollCmd, Int32 PitchCmd, Int32 ZoomCmd)
        {
            lastManualPosition.adjust_gimbal_position(RollCmd, PitchCmd, ZoomCmd);

            if ((RollCmd == 0)&&(PitchCmd == 0)) // Then it was a zoom event
            {
                DoCameraCmd(NvCommands.Set_FOV, lastManualPosition.FOV);
            }
            else
            {
                set_gimbal_mode(SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
            }
        }
        /*===========================================================================
* FUNCTION            : Send_DigiCamCtrlMsg
*
* DESCRIPTION         : Send MAV_CMD_DO_DIGICAM_CONTROL message to NV
*
* INPUT               : os_cmd - NVCommand ID
*                       os_p1  - Param 1
*                       os_p2  - Param 2
*                       os_p3  - Param 3
*                       os_p4  - Param 4
*                       os_p5  - Param 5
*                       os_p6  - Param 6
*
*==========================================================================*/
        private void SendDigiCamCtrlMsg(float os_cmd, float os_p1 = 0, float os_p2 = 0, float os_p3 = 0, float os_p4 = 0, float os_p5 = 0, float os_p6 = 0)
        {
            // Packs the seven values into param1 through param7 in order, so os_cmd lands in
            // param1, and sends the same bytes on both sockets. Failures are logged and not
            // rethrown, so callers cannot detect a failed send.
            try
            {
                log.Debug("Sending DIGICAM_CONTROL message. Cmd:{0} p1:{1}", os_cmd, os_p1);
                TaldalixMessage msg = new TaldalixMessage();
                byte[] bytes = msg.GenerateMAVLinkPacket(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t()
                {
                    command = MAV_CMD.DO_DIGICAM_CONTROL,
                    confirmation = 0,
                    param1 = os_cmd,
                    param2 = os_p1,
                    param3 = os_p2,
                    param4 = os_p3,
                    param5 = os_p4,
                    param6 = os_p5,
                    param7 = os_p6,
                    target_system = (byte)gimbal_system_id,
                    target_component = 0
                }, 1, 0);

                gimbal_in_udp?.Send(bytes);
                gimbal_out_udp?.Send(bytes);

            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in SendDigiCamCtrlMsg. {1}", e.GetType(), e.Message);
            }

        }
        public void reboot_gimbal()
        {
        }

        /// <summary>
        /// With a position, sends DO_SET_ROI_LOCATION with latitude in param5, longitude in param6
        /// and, in param7, GroundASL, or alt when GroundASL is NaN. For example, a NaN GroundASL
        /// with alt 120 sends 120. A null position sends DO_SET_ROI_NONE instead. CurrentMode is
        /// set once the packet is built and before it is sent, so a send failure still leaves the
        /// new mode recorded.
        /// </summary>
        public void set_ROI(taldalixPosition pos = null)
        {
            try
            {
                log.Debug("Sending MAV_CMD_DO_SET_ROI_LOCATION. Alt:{0} GroundASL:{1}", pos?.alt, pos?.GroundASL);
                TaldalixMessage msg = new TaldalixMessage();
                byte[] bytes = null;
                Taldalix taldalix = Taldalix.GetInstance();

                if (pos != null)
                {
                    bytes = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t()
                    {
                        command = MAV_CMD.DO_SET_ROI_LOCATION,
                        confirmation = 0,
                        param1 = 0,
                        param2 = 0,
                        param3 = 0,
                        param4 = 0,
                        param5 = (float)pos.lat,
                        param6 = (float)pos.lon,
                        param7 = (float)(double.IsNaN(pos.GroundASL) ? pos.alt : pos.GroundASL),// if we have ASL send it instead of ellipsoid alt
                        target_system = (byte)gimbal_system_id,
                        target_component = 0
                    }, (byte)taldalix.MiriRelGCSId, 0);
                    CurrentMode = SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_PTC;
                }
                else  // send ROI_NONE to disable ROI mode and set to manual mode
                {
                    bytes = msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t()
                    {
                        command = MAV_CMD.DO_SET_ROI_NONE,
                        confirmation = 0,
                        param1 = 0,
                        param2 = 0,
                        param3 = 0,
                        param4 = 0,
                        param5 = 0,
                        param6 = 0,
                        param7 = 0,
                        target_system = (byte)gimbal_system_id,
                        target_component = 0
                    }, (byte)taldalix.MiriRelGCSId, 0);
                    CurrentMode = SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL;
                }

                gimbal_in_udp?.Send(bytes);
                gimbal_out_udp?.Send(bytes);
            }
            catch (Exception e)
            {
                log.Error("Ignoring {0} in set_ROI. {1}", e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// The sender address is ignored; every datagram from either socket goes to the parser.
        /// </summary>
        private void gimbal_UDPMavlinkPacketReceived(System.Net.IPEndPoint sender, byte[] packet)
        {
            GimbalMavlink.ParseBytes(packet);
        }

        /// <summary>
        /// Reads exactly the bytes available when the event fires and passes them to the parser, so
        /// a packet split across two events arrives in two ParseBytes calls. Returns at once if the
        /// port is closed.
        /// </summary>
        private void serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (!mySerialPort.IsOpen)
                return;

            int len = mySerialPort.BytesToRead;
            byte[] buffer = new byte[len];

            mySerialPort.Read(buffer, 0, len);

            GimbalMavlink.ParseBytes(buffer);
        }

        /// <summary>
        /// Packets with system_id 255 are relayed to the GCS before any other check. Commands and
        /// acks are dropped, heartbeats and parameter values are only logged, mount mode and
        /// orientation are stored in their properties, and v2-extension reports go into
        /// report_buffer; any other payload logs a warning.
        /// </summary>
        private void gimbal_MavlinkPacketReceived(object sender, TaldalixMessage msg)
        {
            String sender_id = "gimbal";
            if(msg.system_id == 255)
                Program.sendUDPtoGCS(msg.toBytes());
            
            try
            {
                if (msg == null || sender_id.Equals(""))
                    return;

                

                // look for GCS messages meant for this sensor id
                if (msg.payload is mavlink_command_long_t || msg.payload is mavlink_command_ack_t)
                {
                }
                else if (msg.payload is mavlink_heartbeat_t heartbeat) {
                    log.Debug("Gimbal HeartBeat Recv: Type:{0} Status:{1}", heartbeat.type, heartbeat.system_status);
                }
                else if (msg.payload is mavlink_param_value_t param) {
                    log.Debug("Gimbal PARAM_VALUE Recv: Id:{0} Value:{1}", param.param_id, param.param_value);
                }
                else if (msg.payload is MAV_MOUNT_MODE) {
                    mode = (MAV_MOUNT_MODE)msg.payload;
                }
                else if (msg.payload is mavlink_mount_orientation_t) {
                    orientation = (mavlink_mount_orientation_t)msg.payload;
                }
                else if (msg.payload is mavlink_v2_extension_t) {
                    // Keyed by the report type as a decimal string: message_type 2 is stored under
                    // "2", which get_sensor_message reads as the ground-cross report. The whole
                    // message is kept because the parsers decode its serialised bytes at fixed
                    // offsets.
                    report_buffer[((mavlink_v2_extension_t)msg.payload).message_type.ToString()] = msg;
                }
                else {
                    log.Warn("Unhandled Gimbal Payload of type {0}", msg.payload.GetType());
                }

            }
            catch(Exception e)
            {
                log.Error("Ignoring Unhandled {0} in gimbal_MavlinkPacketReceived. {1}", e.GetType(), e.Message);
            }
        }

        
        /// <summary>
        /// Copies payloadlength bytes from bytearray, starting at startoffset, into a zeroed
        /// unmanaged buffer the size of obj's type, then marshals a new boxed struct from that
        /// buffer into obj. Bytes past payloadlength stay zero, so a short copy leaves the trailing
        /// fields at 0, and payloadlength must not exceed the struct size. With the default of 0,
        /// nothing is copied and the result is all zero.
        /// </summary>
        public static void ByteArrayToStructure(byte[] bytearray, ref Object obj, int startoffset, int payloadlength = 0)
        {
            int rawsize = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            // Clear out RAM using 64-bit addresses for better performance
            for (int i = 0; i < rawsize - (rawsize % 8); i += 8)
            {
                // For the 59-byte SysReport, this loop writes seven 8-byte zeros covering bytes
                // 0–55, and the next loop clears bytes 56–58 one at a time.
                Marshal.WriteInt64(buffer, i, 0);
            }
            for (int i = rawsize - (rawsize % 8); i < rawsize; i++)
            {
                Marshal.WriteByte(buffer, i, 0);
            }


            // Throws ArgumentException if bytearray holds fewer than startoffset + payloadlength
            // bytes; the buffer is still freed.
            try
            {
                Marshal.Copy(bytearray, startoffset, buffer, payloadlength);
                // PtrToStructure returns a new boxed value that replaces obj through the ref
                // parameter, so the caller must unbox from that reference rather than from the
                // object it passed in.
                obj = Marshal.PtrToStructure(buffer, obj.GetType());
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Decodes from byte 12 of the packet (StartIndex 10 plus 2) and copies 51 bytes, so the
        /// packet must hold at least 63 bytes; the last two SysReport fields stay zero.
        /// </summary>
        internal void MavlinkParseSysReport(byte[] packet, ref SysReport report)
        {
            int StartIndex = 10;
            object entry = new GimbalSensor.SysReport();
            ByteArrayToStructure(packet, ref entry, StartIndex + 2, 51);
            report = (SysReport)entry;
        }

        /// <summary>
        /// Same offset with 52 bytes, so the packet must hold at least 64 bytes; every LosReport
        /// field is filled.
        /// </summary>
        internal void MavlinkParseLosReport(byte[] packet, ref LosReport report)
        {
            int StartIndex = 10;
            object entry = new GimbalSensor.LosReport();
            ByteArrayToStructure(packet, ref entry, StartIndex + 2, 52);
            report = (LosReport)entry;
        }

        /// <summary>
        /// Same offset with 16 bytes, so the packet must hold at least 28 bytes; all four floats
        /// are filled.
        /// </summary>
        internal void MavlinkParseGndCrsReport(byte[] packet, ref GndCrsReport report)
        {
            int StartIndex = 10;
            object entry = new GndCrsReport();
            ByteArrayToStructure(packet, ref entry, StartIndex + 2, 16);
            report = (GndCrsReport)entry;
        }

        /// <summary>
        /// Decodes a v2-extension message by its message_type, using the same offsets and lengths
        /// as the MavlinkParse methods; other types are logged at debug level. A payload that is
        /// not a v2 extension leaves ext null, so reading message_type throws, and the catch logs
        /// the error.
        /// </summary>
        private void processExtensionMsg(TaldalixMessage msg)
        {
            int StartIndex = 10;
            mavlink_v2_extension_t ext = msg.payload as mavlink_v2_extension_t;
            byte[]packet = msg.toBytes();

            try {
                switch (ext.message_type)
                {
                    case (ushort)GimbalSensor.MavReportType.SystemReport:
                        object entry = new GimbalSensor.SysReport();
                        ByteArrayToStructure(packet, ref entry, StartIndex + 2, 51);
                        GimbalSensor.SysReport sysRpt = (SysReport)entry;
                        break;
                    case (ushort)GimbalSensor.MavReportType.GndCrsReport:
                        object gndCrsEntry = new GimbalSensor.GndCrsReport();
                        ByteArrayToStructure(packet, ref gndCrsEntry, StartIndex + 2, 16);
                        GimbalSensor.GndCrsReport gndCrsRpt = (GimbalSensor.GndCrsReport)gndCrsEntry;
                        break;
                    case (ushort)GimbalSensor.MavReportType.LosReport:
                        object losEntry = new GimbalSensor.LosReport();
                        ByteArrayToStructure(packet, ref losEntry, StartIndex + 2, 52);
                        LosReport losRpt = (LosReport)losEntry;
                        break;
                    
                    default:
                    log.Debug("v2_extension: UnSupported Type:{0}", ext.message_type);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Error("Ignoring Unhandled {0} in processExtensionMsg. {1}", e.GetType(), e.Message);
            }
        }
    }
}
