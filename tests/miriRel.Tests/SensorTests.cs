/*
 * Drives the real payload classes through SensorManager over loopback UDP. The test owns three
 * kinds of socket: one playing the server on 16400, one playing the FMU and sending to miriRel on
 * 16401, and, for gimbal tests, one on [::1] playing the gimbal. start rebuilds the shared
 * singletons from a fresh config file and waits until an FMU heartbeat has made the platform.
 * Frames the test sends as the server need link, the server-side endpoint that state<T> learns
 * from a state message, so in each test a state read comes before the first such frame. A few
 * tests skip the network and call SwitchSensor, CameraGimbalSensor_Position or SFM3300 directly.
 */
using System.Collections.Concurrent;
using System.Device.I2c;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IxneMex.Mavlink;
using miriRel.Devices;
using Newtonsoft.Json.Linq;
using Xunit;
using static IxneMex.Mavlink.MAVLink;
using static miriRel.Tests.TestWire;

namespace miriRel.Tests
{
    /// <summary>
    /// The payloads of OnboardSensors through SensorManager as start joins it: state to the server,
    /// parameters, server commands through ArcSoft, the gimbal link; and the rules they rest on.
    /// Ports 16400-16449 (gimbal on [::1]).
    /// </summary>
    [Collection("miriRel")]
    public class SensorTests : IDisposable
    {
        const int ServerPort = 16400, FmuPort = 16401, GimbalPort = 16402;
        static ConcurrentQueue<string> log_lines => TestLog.log_lines;
        /// <summary>
        /// Program.Start_FMU_Interface runs once per process. xUnit makes a new instance for each
        /// test, so this flag has to be static.
        /// </summary>
        static bool fmu_link = false;
        // A GimbalSensor keeps its port after Shutdown, so each one gets the next port.
        static int gimbal_port = 16410;


        /// <summary>
        /// Bound anew for each test instance; Dispose frees the port so the next test can bind it
        /// again.
        /// </summary>
        UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, ServerPort));
        /// <summary>
        /// Port 0 takes any free port. Commands that miriRel sends towards the FMU arrive on this
        /// socket, where receive(fmu, ...) reads them.
        /// </summary>
        UdpClient fmu = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// The endpoint miriRel sends state from, captured by state&lt;T&gt;. It stays null until
        /// then, so command and server.Send need a state read first.
        /// </summary>
        IPEndPoint link;

        public void Dispose()
        {
            // Shuts down in the same order as start does.
            SensorManager.Shutdown();
            Taldalix.Shutdown();
            taldalixCommMgr.Shutdown();
            server.Dispose();
            fmu.Dispose();
        }

        /// <summary>
        /// Fresh server link, platform (made by an FMU heartbeat) and SensorManager for these payloads.
        /// </summary>
        private void start(string onboard, object settings = null, bool sensors = true)
        {
            // Clearing the singletons first means whatever is built next reads the config written
            // below.
            SensorManager.Shutdown();
            Taldalix.Shutdown();
            taldalixCommMgr.Shutdown();
            // GimbalPort takes gimbal_port and then increments it, so each start hands the gimbal
            // a new port unless the settings override it.
            JObject json = JObject.FromObject(new
            {
                OnboardSensors = onboard, TALDALIX_SERVER_HOST = "127.0.0.1", TALDALIX_SERVER_PORT = ServerPort, TALDALIX_SYSID = 42,
                CELLULAR_STATE_INTERVAL = 300, FMU_SERIAL = FmuPort.ToString(), GimbalPort = gimbal_port++, CameraGimbal_Address = "::1", CameraGimbal_Interface = "lo"
            });
            // Gives every kind a serial made from its first four letters, so "Gripper" becomes
            // "SN-Grip", which is what the theory's serial column expects.
            foreach (string kind in new[] { "Gripper", "Switch", "FirebirdSwitch", "VideoCamera", "PRIVERIO", "ISSMS", "Flow", "Battery", "CameraGimbal", "SuperVolo" })
                json["Sensor_Serial_Number_" + kind] = "SN-" + kind.Substring(0, 4);
            // JObject.Merge replaces matching keys, so the settings win over the defaults above,
            // as with the "EMPTY" gimbal serial or a fixed GimbalPort.
            if (settings != null)
                json.Merge(JObject.FromObject(settings));
            // A new temporary directory each call keeps each start's file separate from the files
            // of earlier starts.
            string path = Path.Combine(Directory.CreateTempSubdirectory("sensortests").FullName, "sensors.conf");
            File.WriteAllText(path, json.ToString());
            taldalixConfig.GetInstance().AppendConfigFile(path);
            if (!fmu_link)
                Program.Start_FMU_Interface();
            fmu_link = true;

            Taldalix taldalix = Taldalix.GetInstance(Interface_types.UDP);
            byte[] heartbeat = frame(MAVLINK_MSG_ID.HEARTBEAT, new mavlink_heartbeat_t { type = MAV_TYPE.QUADROTOR, autopilot = MAV_AUTOPILOT.ARDUPILOTMEGA, system_status = MAV_STATE.STANDBY }, 1, 1);
            // Resends the heartbeat every 100 ms until the platform's arc_system is set or wait
            // runs out. The assertion after the loop stops the test if it never is.
            for (DateTime end = DateTime.UtcNow + wait; taldalix.arcsoft.arc_system == null && DateTime.UtcNow < end; Thread.Sleep(100))
                fmu.Send(heartbeat, new IPEndPoint(IPAddress.Loopback, FmuPort));
            Assert.NotNull(taldalix.arcsoft.arc_system);
            // Passing sensors as false leaves SensorManager unmade; the Test_GIMBAL test calls
            // start that way.
            if (sensors)
                SensorManager.GetInstance();
        }

        /// <summary>A DIGICAM_CONTROL to the gimbal: param1 is the camera command, param2 its value.</summary>
        private static bool digicam(TaldalixMessage m, float cmd, float value)
        {
            // Floats are compared exactly, which holds for the whole-number values used here.
            return m.payload is mavlink_command_long_t c && c.command == MAV_CMD.DO_DIGICAM_CONTROL && c.param1 == cmd && c.param2 == value;
        }

        /// <summary>The next state message of this type that the server gets.</summary>
        private T state<T>() where T : class
        {
            // Also records the sender as link. Returns null when receive finds no matching
            // message.
            return receive(server, m => m.payload is T, s => link = s)?.payload as T;
        }

        private void command(TALDALIX_CMD cmd, int param1, int param2 = 0, int param3 = 0)
        {
            // Takes the sequence that follows the platform's current command_sequence;
            // target_system 42 is the TALDALIX_SYSID that start writes.
            uint sequence = ArcCommands.nextCommandSequence(Taldalix.GetInstance().arcsoft.command_sequence, null);
            server.Send(frame(MAVLINK_MSG_ID.TALDALIX_COMMAND, new mavlink_taldalix_command_t
            {
                command = cmd, command_sequence = sequence, param1 = param1, param2 = param2, param3 = param3, target_system = 42
            }), link);
        }

        /// <summary>
        /// Each row names a payload, the state message type it reports with, and the serial that
        /// start gives it.
        /// </summary>
        [Theory]
        [InlineData("GRIPPER", typeof(mavlink_taldalix_sensor_gripper_t), "SN-Grip")]
        [InlineData("SWITCH", typeof(mavlink_taldalix_sensor_switch_t), "SN-Swit")]
        [InlineData("FIREBIRDSWITCH", typeof(mavlink_taldalix_sensor_switch_t), "SN-Fire")]
        [InlineData("VIDEOCAMERA", typeof(mavlink_taldalix_sensor_camera_t), "SN-Vide")]
        [InlineData("PRIVERIO", typeof(mavlink_taldalix_sensor_priverio_t), "SN-PRIV")]
        [InlineData("ISSMS", typeof(mavlink_taldalix_sensor_issms_t), "SN-ISSM")]
        [InlineData("BATTERY", typeof(mavlink_taldalix_sensor_battery_t), "SN-Batt")]
        [InlineData("GIMBAL", typeof(mavlink_taldalix_sensor_cameragimbal_t), "SN-Came")]
        [InlineData("SUPERVOLO", typeof(mavlink_taldalix_sensor_supervolo_t), "SN-Supe")]
        public void each_payload_reports_its_state_to_the_server(string name, Type message, string serial)
        {
            start(name);

            TaldalixMessage msg = receive(server, m => m.payload?.GetType() == message);

            Assert.Equal(42, msg.system_id);
            // The field is padded with NULs, so they are trimmed before comparing.
            Assert.Equal(serial, Encoding.ASCII.GetString((byte[])message.GetField("serial_num").GetValue(msg.payload)).TrimEnd('\0'));
            // A nonzero byte shows the parameter hash was filled in rather than left all zeros.
            Assert.Contains((byte[])message.GetField("param_hash").GetValue(msg.payload), b => b != 0);
        }

        [Fact]
        public void a_payload_without_serial_or_an_unknown_name_is_logged_and_skipped()
        {
            // Cleared first so that the Contains checks below can only match lines logged during
            // this start.
            log_lines.Clear();
            // "EMPTY" counts as a missing serial and NOSUCH is an unknown name. BATTERY's state
            // report below shows the remaining payloads still start.
            start("NOSUCH,GIMBAL,BATTERY", new { Sensor_Serial_Number_CameraGimbal = "EMPTY" });

            Assert.NotNull(state<mavlink_taldalix_sensor_battery_t>());
            Assert.Null(SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal));
            Assert.Contains(log_lines, l => l.Contains("Could not find sensor NOSUCH"));
            Assert.Contains(log_lines, l => l.Contains("CameraGimbalSensor missing serial number!"));
        }

        [Fact]
        public void server_sensor_commands_switch_grab_release_and_stream()
        {
            start("SWITCH,GRIPPER,VIDEOCAMERA");
            byte[] hash = state<mavlink_taldalix_sensor_switch_t>().param_hash;

            // param2 names the payload by its SensorType number, param3 is on (1) or off.
            command(TALDALIX_CMD.SENSOR_CMD, (int)SENSORMGR_CMDS.SensorState, (int)SensorType.Switch, 1);
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_switch_t)?.status == 1));
            // Turning the switch on leaves its parameter hash unchanged.
            Assert.Equal(hash, state<mavlink_taldalix_sensor_switch_t>().param_hash);

            command(TALDALIX_CMD.SENSOR_CMD, (int)SENSORMGR_CMDS.SensorState, (int)SensorType.Gripper, 1);
            // The gripper command reaches the FMU socket as a command_long, with param2 1 to grab
            // here and 0 to release below.
            var grab = receive(fmu, m => (m.payload as mavlink_command_long_t)?.command == (MAV_CMD)211)?.payload as mavlink_command_long_t;
            Assert.Equal(1f, grab.param2);
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_gripper_t)?.state == 1));

            // No payload named: every payload that takes the command gets it.
            command(TALDALIX_CMD.SENSOR_CMD, (int)SENSORMGR_CMDS.SensorState, 0, 0);
            var release = receive(fmu, m => (m.payload as mavlink_command_long_t)?.command == (MAV_CMD)211)?.payload as mavlink_command_long_t;
            Assert.Equal(0f, release.param2);
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_switch_t)?.status == 0));

            // gst-client is not on these machines: the stream does not start and that is logged.
            log_lines.Clear();
            command(TALDALIX_CMD.SENSOR_CMD, (int)SENSORMGR_CMDS.StreamVideo, (int)SensorType.Camera, 1);
            // Polls for up to wait until the failure shows in the log.
            for (DateTime end = DateTime.UtcNow + wait; !log_lines.Any(l => l.Contains("gst-client")) && DateTime.UtcNow < end;)
                Thread.Sleep(100);
            Assert.Contains(log_lines, l => l.Contains("/usr/local/bin/gst-client"));
            Assert.False(((VideoCameraSensor)SensorManager.GetInstance().GetSensorByType(SensorType.Camera)).IsStreaming);
        }

        [Fact]
        public void payloads_ignore_commands_until_initialized_and_are_shut_down_after_shutdown()
        {
            start("PRIVERIO, ISSMS");
            var payloads = new[] { SensorType.PRIVERIO, SensorType.ISSMS }.Select(t => SensorManager.GetInstance().GetSensorByType(t)).ToList();
            SensorManager.Shutdown();
            // Shutting down the manager marks every payload it made as shut down.
            Assert.All(payloads, p => Assert.True(p.IsShutdown()));

            // Made but not initialized: an on command neither sets the switch nor moves the FMU's servo.
            var plain = new SwitchSensor(90);
            var firebird = new FirebirdSwitchSensor(91);
            plain.ProcessCommand(SensorCommands.SensorStateOn);
            firebird.ProcessCommand(SensorCommands.SensorStateOn);
            Assert.False(plain.State || firebird.State);
        }

        [Fact]
        public void priverio_turns_on_pauses_unpauses_and_off()
        {
            start("PRIVERIO");
            SensorManager manager = SensorManager.GetInstance();
            var priverio = (PRIVERIOSensor)manager.GetSensorByType(SensorType.PRIVERIO);

            // Commands given to the manager reach PRIVERIO, the only payload here. The on/off pair
            // shows in the server's state messages, the pause pair only in PayloadPaused.
            manager.ProcessCommand(SensorCommands.SensorStateOn);
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_priverio_t)?.state == 1));
            manager.ProcessCommand(SensorCommands.Pause);
            Assert.True(priverio.PayloadPaused);
            manager.ProcessCommand(SensorCommands.Unpause);
            Assert.False(priverio.PayloadPaused);
            manager.ProcessCommand(SensorCommands.SensorStateOff);
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_priverio_t)?.state == 0));
        }

        [Fact]
        public void parameter_request_and_update_reach_the_payload_and_its_next_report()
        {
            start("GIMBAL");
            var before = state<mavlink_taldalix_sensor_cameragimbal_t>();
            byte comp = (byte)SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal).ComponentId;

            // Changed parameters change param_hash in the next report, which is how the update is
            // detected.
            server.Send(frame(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERAGIMBAL, new mavlink_taldalix_param_sensor_cameragimbal_t
            {
                target_system = 42, target_component = comp, auto_acquire = 1, auto_upload = 3, image_dist = 50
            }), link);
            Assert.NotNull(receive(server, m => m.payload is mavlink_taldalix_sensor_cameragimbal_t s && !s.param_hash.SequenceEqual(before.param_hash)));

            server.Send(frame(MAVLINK_MSG_ID.TALDALIX_PARAM_REQUEST_READ, new mavlink_taldalix_param_request_read_t { target_system = 42, target_component = comp }), link);
            var param = (mavlink_taldalix_param_sensor_cameragimbal_t)receive(server, m => m.payload is mavlink_taldalix_param_sensor_cameragimbal_t).payload;
            // auto_upload was sent as 3 and reads back as 1; auto_acquire and image_dist come back
            // as sent.
            Assert.Equal((1, 1, 50), (param.auto_acquire, param.auto_upload, param.image_dist));

            // A parameter message for a component with no payload is logged and dropped.
            SensorManager.GetInstance().process_param_message(250, new mavlink_taldalix_param_sensor_switch_t());
            Assert.Contains(log_lines, l => l.Contains("Sensor not found to process param message for component 250."));
        }

        [Fact]
        public void gimbal_gets_heartbeat_and_time_twice_a_second_and_its_system_report_shows_in_the_next_state()
        {
            using UdpClient gimbal = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, GimbalPort));
            // The anonymous GimbalPort overrides the incremented port, so the sensor talks to the
            // socket bound above.
            start("GIMBAL", new { GimbalPort });

            IPEndPoint from = null;
            // Captures the sensor's address so the report below can be sent back to it.
            receive(gimbal, m => m.payload is mavlink_heartbeat_t h && h.type == MAV_TYPE.GENERIC, s => from = s);
            DateTime at = DateTime.UtcNow;
            Assert.NotNull(receive(gimbal, m => m.payload is mavlink_system_time_t));
            Assert.NotNull(receive(gimbal, m => m.payload is mavlink_heartbeat_t h && h.type == MAV_TYPE.GENERIC));
            // The timer starts after the first heartbeat, so this shows consecutive heartbeats
            // come more than 400 ms apart.
            Assert.True(DateTime.UtcNow - at > TimeSpan.FromMilliseconds(400));

            // System report: recording, Pilot mode (4), body right after message_type.
            byte[] report = new byte[59];
            BitConverter.GetBytes(30f).CopyTo(report, 8);
            report[13] = 1;
            report[16] = (byte)NvSystemModes.Pilot;
            BitConverter.GetBytes(-99f).CopyTo(report, 51);
            // Report bytes 0 to 2 fill the extension's network, system and component fields, and
            // the other 56 bytes go into the 249-byte payload: 3 + 56 = 59.
            var ext = new mavlink_v2_extension_t { message_type = 0, target_network = report[0], target_system = report[1], target_component = report[2], payload = new byte[249] };
            Array.Copy(report, 3, ext.payload, 0, 56);
            // Sent as system 1, component 154, to the address the gimbal's heartbeats came from.
            gimbal.Send(frame(MAVLINK_MSG_ID.V2_EXTENSION, ext, 1, 154), from);

            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_cameragimbal_t)?.is_recording == 1));
            Assert.Equal(NvSystemModes.Pilot, ((GimbalSensor)SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal)).CurrentCameraMode);
        }

        [Fact]
        public void gimbal_command_starts_the_gimbal_with_its_camera_commands()
        {
            using UdpClient gimbal = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, gimbal_port));
            // The files Test_GIMBAL loads from the working directory go before this test's settings.
            foreach (string name in new[] { "miriRel.conf", "taldalix.conf", "video.conf" })
                taldalixConfig.GetInstance().AppendConfigFile(name);
            // start reads gimbal_port before incrementing it, so the socket above is bound to the
            // very port the sensor is given.
            start("GIMBAL", sensors: false);
            // Runs on its own thread so that this thread can read the gimbal socket meanwhile.
            var job = new Thread(() => Program.Test_GIMBAL());
            job.Start();
            try
            {
                Assert.NotNull(receive(gimbal, m => digicam(m, (float)NvCommands.Set_FOV, 65)));
            }
            finally
            {
                // The job loops until an exception; an interrupt ends its sleep.
                while (!job.Join(100))
                    job.Interrupt();
            }
        }

        [Fact]
        public void gimbal_server_commands_and_the_fmu_camera_trigger_reach_the_gimbal()
        {
            using UdpClient gimbal = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, gimbal_port));
            start("GIMBAL");
            // Read only to learn link for the commands below.
            state<mavlink_taldalix_sensor_cameragimbal_t>();

            // Roll and pitch 0: a zoom step in, sent as the new FOV (65 less one step) alone.
            command(TALDALIX_CMD.SET_CAMERAGIMBAL_POSITION, 0, 0, 1);
            Assert.NotNull(receive(gimbal, m => digicam(m, (float)NvCommands.Set_FOV, 60)));
            // A roll step points the gimbal in manual mode (pitch/pan), though no system report came yet.
            command(TALDALIX_CMD.SET_CAMERAGIMBAL_POSITION, 1, 0, 0);
            Assert.NotNull(receive(gimbal, m => digicam(m, 0, 4)));
            // A region of interest with a known ground height aims at that height in metres.
            SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal).ProcessCommand(SensorCommands.TrackROI,
                new taldalixPosition(35.085, -106.65, 100) { GroundASL = 1500 });
            Assert.NotNull(receive(gimbal, m => m.payload is mavlink_command_long_t c && c.command == MAV_CMD.DO_SET_ROI_LOCATION && c.param7 == 1500));

            // A CAMERA_FEEDBACK arriving from the FMU makes miriRel send the gimbal a snapshot
            // command.
            fmu.Send(frame(MAVLINK_MSG_ID.CAMERA_FEEDBACK, new mavlink_camera_feedback_t { lat = 473977000, lng = 85456000, alt_rel = 50, img_idx = 3 }, 1, 1),
                new IPEndPoint(IPAddress.Loopback, FmuPort));
            Assert.NotNull(receive(gimbal, m => digicam(m, (float)NvCommands.Take_Snapshot, 0)));
        }

        [Fact]
        public void supervolo_keeps_its_consumption_when_the_fuel_battery_reports()
        {
            start("SUPERVOLO");
            var to_miriRel = new IPEndPoint(IPAddress.Loopback, FmuPort);

            fmu.Send(frame(MAVLINK_MSG_ID.BATTERY_STATUS, new mavlink_battery_status_t { id = 0, current_consumed = 120 }, 1, 1), to_miriRel);
            // The first battery's consumption shows on the SuperVolo with its sign flipped, so 120
            // becomes -120.
            Assert.NotNull(receive(server, m => (m.payload as mavlink_taldalix_sensor_supervolo_t)?.current_consumed == -120));
            // Battery id 1's remaining charge becomes fuel_level, and the consumption from battery
            // 0 must stay at -120.
            fmu.Send(frame(MAVLINK_MSG_ID.BATTERY_STATUS, new mavlink_battery_status_t { id = 1, battery_remaining = 40 }, 1, 1), to_miriRel);
            var state = (mavlink_taldalix_sensor_supervolo_t)receive(server, m => (m.payload as mavlink_taldalix_sensor_supervolo_t)?.fuel_level == 40).payload;
            Assert.Equal(-120, state.current_consumed);
        }

        [Fact]
        public void gimbal_position_steps_clamp_and_follow_the_report_outside_manual_mode()
        {
            var position = new CameraGimbalSensor_Position();
            position.set_gimbal_position(10, -88, 3);

            // The asserted values fit one step of 5 per axis, with limits: pan goes from 10 to 15,
            // pitch from -88 to -93 and is held at -90, FOV from 3 to -2 and is held at 1.
            position.adjust_gimbal_position(1, -1, 1);
            Assert.Equal((15f, -90f, 1f), (position.Pan, position.Pitch, position.FOV));

            var report = new GimbalSensor.SysReport { roll = 20, pitch = -30, fov = 40 };
            // Neither the manual-mode report nor the empty NADIR report changes the position. Only
            // the filled report outside manual mode replaces pan (taken from roll), pitch and FOV.
            position.UpdatePosition(report, SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL);
            position.UpdatePosition(new GimbalSensor.SysReport(), SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_NADIR);
            Assert.Equal((15f, -90f, 1f), (position.Pan, position.Pitch, position.FOV));
            position.UpdatePosition(report, SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_NADIR);
            Assert.Equal((20f, -30f, 40f), (position.Pan, position.Pitch, position.FOV));
        }

        /// <summary>An I2C device that records writes and answers reads with given bytes.</summary>
        class FakeI2c : I2cDevice
        {
            /// <summary>
            /// Each write is recorded as its own array, in call order.
            /// </summary>
            public List<byte[]> written = new List<byte[]>();
            public byte[] answer;
            public override I2cConnectionSettings ConnectionSettings => new I2cConnectionSettings(1, 64);
            /// <summary>
            /// Copies answer into the meter's buffer, so answer must be set before any read and be
            /// no longer than that buffer.
            /// </summary>
            public override void Read(Span<byte> buffer) => answer.CopyTo(buffer);
            public override byte ReadByte() => answer[0];
            public override void Write(ReadOnlySpan<byte> buffer) => written.Add(buffer.ToArray());
            public override void WriteByte(byte value) => written.Add(new[] { value });
            public override void WriteRead(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer) => throw new NotSupportedException();
        }

        [Fact]
        public void flow_meter_commands_and_flow_from_offset_scale_and_crc()
        {
            var device = new FakeI2c();
            var meter = new SFM3300(device);

            meter.StartMeasurements();
            meter.ResetDevice();
            // Each command is a single two-byte write.
            Assert.Equal(new[] { new byte[] { 0x10, 0x00 }, new byte[] { 0x20, 0x00 } }, device.written);

            device.answer = new byte[] { 0x84, 0xB0, 0x1F };
            Assert.Equal(10.0, meter.GetFlowInSlm(), 6);
            device.answer = new byte[] { 0x7D, 0xA8, 0x00 };
            // A reading the meter rejects comes out as an IOException instead of a flow value.
            Assert.Throws<IOException>(() => meter.GetFlowInSlm());
        }
    }
}
