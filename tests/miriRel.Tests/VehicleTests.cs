/*
 * Runs miriRel's Program.Start in this process against two loopback UDP sockets, one playing the
 * FMU and one the TaldaLix server, and checks the MAVLink traffic between them. The Vehicle
 * constructor writes settings pointing at free ports, resets the static program state and starts
 * the program, while a background loop feeds heartbeat and position frames to the FMU port. Tests
 * then inject frames with to_fmu and to_mirirel and wait with at_fmu and at_server, which fail the
 * test after 20 s without a match. to_mirirel needs link, which only at_server sets, so some
 * at_server call, usually created, must come first.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using IxneMex.Mavlink;
using Xunit;
using static IxneMex.Mavlink.MAVLink;
using static miriRel.Tests.TestWire;

namespace miriRel.Tests
{
    /// <summary>
    /// The vehicle jobs through `start` as a user runs it: a test FMU talks to the FMU port and a
    /// test server to the TaldaLix link, and ArcSoft drives ArcSystem, commands, parameters and
    /// missions between them. Then the parameter hash rule. Ports are free ones, so runs of these
    /// tests in other checkouts do not collide.
    /// </summary>
    [Collection("miriRel")]
    public class VehicleTests
    {
        /// <summary>
        /// `start` on free ports, with a test FMU that sends `heartbeat` (and a position)
        /// every 200 ms and a test server that learns miriRel's link address from what arrives.
        /// </summary>
        private sealed class Vehicle : IDisposable
        {
            /// <summary>
            /// Bound to a port the OS picks; frames to miriRel's FMU port go out from here and
            /// at_fmu reads from here, so the test sees whatever miriRel sends back to this socket.
            /// </summary>
            public readonly UdpClient fmu = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public readonly UdpClient server;
            /// <summary>
            /// Null until at_server has received a datagram; it then holds the sender address, and
            /// to_mirirel sends there.
            /// </summary>
            public IPEndPoint link;
            /// <summary>
            /// Read by the background loop on every round, so assigning a new value changes what
            /// the FMU reports within about 200 ms.
            /// </summary>
            public mavlink_heartbeat_t heartbeat;
            private readonly IPEndPoint fmu_port;
            /// <summary>
            /// Cancelled in Dispose to end the heartbeat loop.
            /// </summary>
            private readonly CancellationTokenSource talking = new CancellationTokenSource();
            private readonly Task<int> start;

            public Vehicle(mavlink_heartbeat_t heartbeat)
            {
                this.heartbeat = heartbeat;
                server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                // The four ports go, in order, to FMU_SERIAL, TELEM_LOS, TELEM_BACKUP and
                // ATAK_PORT.
                int[] port = Enumerable.Range(0, 4).Select(i => free_port()).ToArray();
                // The server's bound port becomes TALDALIX_SERVER_PORT, so miriRel's link sends to
                // this socket; OnboardSensors is cleared and the cellular interval set to 300.
                FileInfo[] files = settings(
                    proxy: new { FMU_SERIAL = port[0].ToString(), TELEM_LOS = "lo,127.0.0.1:" + port[1], TELEM_BACKUP = "lo,127.0.0.1:" + port[2], ATAK_PORT = port[3], OnboardSensors = "" },
                    taldalix: new { TALDALIX_SERVER_HOST = "127.0.0.1", TALDALIX_SERVER_PORT = ((IPEndPoint)server.Client.LocalEndPoint).Port, CELLULAR_STATE_INTERVAL = 300 });
                fmu_port = new IPEndPoint(IPAddress.Loopback, port[0]);

                // Static state is reset before each start, with a fresh Program.cancellationSource
                // that Dispose cancels to end this run.
                Taldalix.Shutdown();
                taldalixCommMgr.Shutdown();
                Program.cancellationSource = new CancellationTokenSource();
                // settings returns the files in the order miriRel.conf, taldalix.conf, video.conf,
                // which is the order Start takes them.
                start = Task.Run(() => Program.Start(files[0], files[1], files[2]));
                // Runs until talking is cancelled, sending a heartbeat and a fixed global position
                // every 200 ms.
                _ = Task.Run(async () => {
                    while (!talking.IsCancellationRequested) {
                        to_fmu(MAVLINK_MSG_ID.HEARTBEAT, this.heartbeat);
                        to_fmu(MAVLINK_MSG_ID.GLOBAL_POSITION_INT, new mavlink_global_position_int_t { lat = 473977418, lon = 85455938, alt = 488000, relative_alt = 10000 });
                        await Task.Delay(200);
                    }
                });
            }

            public void to_fmu(MAVLINK_MSG_ID id, object payload)
            {
                // FMU-side frames carry system 1, component 1.
                fmu.Send(frame(id, payload, 1, 1), fmu_port);
            }

            public void to_mirirel(MAVLINK_MSG_ID id, object payload)
            {
                // Server-side frames carry system 255, component 0.
                server.Send(frame(id, payload, 255, 0), link);
            }

            public T at_server<T>(Func<T, bool> match = null) where T : class
            {
                // Every datagram read updates link with its sender.
                return receive(server, match, s => link = s);
            }

            public T at_fmu<T>(Func<T, bool> match = null) where T : class
            {
                return receive(fmu, match, null);
            }

            /// <summary>The state of the vehicle once ArcSoft made it from the heartbeat.</summary>
            public mavlink_taldalix_state_copter_t created()
            {
                // Tests take the command_sequence of this first copter state as the base for the
                // sequences they send.
                return at_server<mavlink_taldalix_state_copter_t>();
            }

            public void Dispose()
            {
                // The heartbeat loop stops before the program is cancelled; sockets close only
                // after Start's task ends or wait runs out.
                talking.Cancel();
                Program.cancellationSource.Cancel();
                start.Wait(wait);
                fmu.Dispose();
                server.Dispose();
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free port; the probe is disposed on return, so the
        /// port is unbound when the caller uses it.
        /// </summary>
        private static int free_port()
        {
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>Reads datagrams until a message of type T matches; fails after 20 s.</summary>
        private static T receive<T>(UdpClient client, Func<T, bool> match, Action<IPEndPoint> sender) where T : class
        {
            // TestWire.receive makes a new parser per call and drops every datagram it reads that
            // does not match, so consecutive calls on one socket also check the order of messages,
            // and the rest of a matching datagram is lost. A timeout gives null, which fails the
            // assert naming T.
            T found = TestWire.receive(client, m => m.payload is T t && (match == null || match(t)), sender)?.payload as T;
            Assert.True(found != null, "no matching " + typeof(T).Name);
            return found;
        }

        private static mavlink_heartbeat_t heartbeat(MAV_TYPE type, uint mode)
        {
            // custom_mode is the flight mode number; in the rover test 16 is still initialising
            // and 4 is HOLD.
            return new mavlink_heartbeat_t { type = type, autopilot = MAV_AUTOPILOT.ARDUPILOTMEGA, custom_mode = mode };
        }

        private static mavlink_taldalix_command_t command(uint sequence, TALDALIX_CMD cmd, int param1 = 0, int param2 = 0, int param3 = 0)
        {
            // Every command in these tests addresses target_system 42.
            return new mavlink_taldalix_command_t { command_sequence = sequence, command = cmd, param1 = param1, param2 = param2, param3 = param3, target_system = 42 };
        }

        [Fact]
        public void fmu_heartbeat_creates_the_vehicle_once_it_is_past_initialising()
        {
            // A rover still INITIALISING creates nothing; when it reports HOLD the rover is made.
            using var v = new Vehicle(heartbeat(MAV_TYPE.GROUND_ROVER, 16));
            // The Taldalix instance exists only once Start has made it.
            Assert.True(SpinWait.SpinUntil(() => Taldalix.GetInstance() != null, wait));
            ArcSoft arcsoft = Taldalix.GetInstance().arcsoft;
            // Feeding the initialising heartbeat straight into process_packet makes the null check
            // below independent of the background loop's timing.
            arcsoft.process_packet(new TaldalixMessage { system_id = 1, payload = v.heartbeat }, "apm");
            Assert.Null(arcsoft.arc_system);
            v.heartbeat = heartbeat(MAV_TYPE.GROUND_ROVER, 4);

            // Read in sequence from one socket, so the boot message must arrive before the
            // registration and the rover state after it.
            Assert.NotNull(v.at_server<mavlink_taldalix_message_t>(m => m.text == "Boot: miriRel 0.01"));
            Assert.NotNull(v.at_server<mavlink_taldalix_comm_registration_t>());
            Assert.NotNull(v.at_fmu<mavlink_mission_clear_all_t>());
            Assert.Equal(MAV_TYPE.GROUND_ROVER, v.at_server<mavlink_taldalix_state_rover_t>().system_type);
        }

        [Fact]
        public void state_reports_follow_set_interval_and_commands_carry_the_next_sequence()
        {
            using var v = new Vehicle(heartbeat(MAV_TYPE.QUADROTOR, 0));
            // Each command carries the next sequence: seq + 1, seq + 2 and so on.
            uint seq = v.created().command_sequence;

            // SET_INTERVAL values are divided by 1000: 700000 gives interval_cell 700 and 90000000
            // gives interval_sat 90000.
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, command(seq + 1, TALDALIX_CMD.SET_INTERVAL, 1, 700000, 90000000));
            var state = v.at_server<mavlink_taldalix_state_copter_t>(s => s.command_sequence == seq + 1);
            Assert.Equal((700, 90000), (state.interval_cell, state.interval_sat));
            Assert.Equal(700, Taldalix.GetInstance().cellular_state_interval);

            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, command(seq + 2, TALDALIX_CMD.IDENTIFY));
            Assert.NotNull(v.at_server<mavlink_taldalix_comm_registration_t>());
            Assert.NotNull(v.at_server<mavlink_taldalix_message_t>(m => m.text == Taldalix.version));

            // The same sequence again is refused: the FMU gets the 1st and 3rd COMPASS_DEC only.
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, command(seq + 3, TALDALIX_CMD.SET_COMPASS_DEC, 250));
            // Repeats seq + 3 and is refused; the value 999 never reaches the FMU.
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, command(seq + 3, TALDALIX_CMD.SET_COMPASS_DEC, 999));
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, command(seq + 4, TALDALIX_CMD.SET_COMPASS_DEC, -120));
            // Two reads in a row get the first and third commands; values are divided by 100, so
            // 250 becomes 2.5 and -120 becomes -1.2.
            var sets = new[] { v.at_fmu<mavlink_param_set_t>(), v.at_fmu<mavlink_param_set_t>() };
            Assert.Equal(new[] { ("COMPASS_DEC", 2.5f), ("COMPASS_DEC", -1.2f) }, sets.Select(p => (p.param_id, p.param_value)));
        }

        [Fact]
        public void fmu_statustext_below_warning_reaches_the_server()
        {
            using var v = new Vehicle(heartbeat(MAV_TYPE.QUADROTOR, 0));
            v.created();

            v.to_fmu(MAVLINK_MSG_ID.STATUSTEXT, new mavlink_statustext_t { severity = MAV_SEVERITY.INFO, text = "just info" });
            v.to_fmu(MAVLINK_MSG_ID.STATUSTEXT, new mavlink_statustext_t { severity = MAV_SEVERITY.CRITICAL, text = "PreArm: bad compass" });

            // Any text but the boot message matches, so a forwarded INFO text would be matched
            // first and fail the next assert.
            var message = v.at_server<mavlink_taldalix_message_t>(m => m.text != "Boot: miriRel 0.01");
            Assert.Equal(("PreArm: bad compass", MAV_SEVERITY.CRITICAL), (message.text, message.severity));
        }

        [Fact]
        public void parameter_request_is_answered_and_a_changed_value_reaches_the_fmu()
        {
            using var v = new Vehicle(heartbeat(MAV_TYPE.QUADROTOR, 0));
            uint seq = v.created().command_sequence;
            // The FMU reports the parameters ArcSystem asked for when it was made.
            foreach (var (name, value) in new[] { ("FENCE_RADIUS", 300f), ("RTL_ALT", 1500f) })
                v.to_fmu(MAVLINK_MSG_ID.PARAM_VALUE, new mavlink_param_value_t { param_id = name, param_value = value, param_type = MAV_PARAM_TYPE.REAL32 });

            // FMU frames are handled on their own tasks, so ask until both values are in.
            mavlink_taldalix_param_copter_t param = null;
            // At most 50 requests; each reply replaces param until it holds both values the FMU
            // sent.
            for (int i = 0; i < 50 && !(param?.fence_radius == 300 && param.rtl_alt == 1500); i++) {
                v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_PARAM_REQUEST_READ, new mavlink_taldalix_param_request_read_t { target_system = 42 });
                param = v.at_server<mavlink_taldalix_param_copter_t>();
            }
            // No command was sent, so command_sequence still equals the one from creation.
            Assert.Equal((300, 1500, seq), (param.fence_radius, param.rtl_alt, param.command_sequence));

            // Only the changed field goes back, and the FMU receives a PARAM_SET for that one
            // name.
            param.fence_radius = 150;
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_PARAM_COPTER, param);
            var set = v.at_fmu<mavlink_param_set_t>();
            Assert.Equal(("FENCE_RADIUS", 150f), (set.param_id, set.param_value));
            // The server then sees a report with the new value and the unchanged one.
            Assert.NotNull(v.at_server<mavlink_taldalix_param_copter_t>(p => p.fence_radius == 150 && p.rtl_alt == 1500));
        }

        [Fact]
        public void mission_of_three_waypoints_loads_into_the_fmu_and_its_acks_are_reported()
        {
            using var v = new Vehicle(heartbeat(MAV_TYPE.QUADROTOR, 3));
            uint seq = v.created().command_sequence;
            // FMU-side mission frames address this id as target_system.
            byte gcs = (byte)Taldalix.GetInstance().MiriRelGCSId;

            // mission_id is NUL-padded to 32 bytes; the state report later returns it with the
            // padding trimmed.
            v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_MISSION_TRANSFER, new mavlink_taldalix_mission_transfer_t {
                command_sequence = seq, mission_parts = 3, target_system = 42, mission_id = Encoding.ASCII.GetBytes("M-1".PadRight(32, '\0'))
            });
            // Waypoints 1 to 3 travel as commands with mission_sequence i, latitude and longitude
            // offset by i and param7 of 20000 times i.
            for (ushort i = 1; i <= 3; i++)
                v.to_mirirel(MAVLINK_MSG_ID.TALDALIX_COMMAND, new mavlink_taldalix_command_t {
                    mission_sequence = i, param5 = 473977418 + i, param6 = 85455938 + i, param7 = 20000 * i, target_system = 42
                });

            // ArduPilot's upload: COUNT (home + 3), one REQUEST per item, then the ACK.
            Assert.Equal(4, v.at_fmu<mavlink_mission_count_t>().count);
            var items = new List<mavlink_mission_item_int_t>();
            // The FMU side requests each item by number, starting at 0 for home.
            for (ushort i = 0; i < 4; i++) {
                v.to_fmu(MAVLINK_MSG_ID.MISSION_REQUEST, new mavlink_mission_request_t { seq = i, target_system = gcs });
                items.Add(v.at_fmu<mavlink_mission_item_int_t>());
            }
            Assert.Equal(new[] { 0, 1, 2, 3 }, items.Select(i => (int)i.seq));
            // items[2] is waypoint 2: x is 473977418 + 2 = 473977420 and z is 40000 / 1000 = 40.
            Assert.Equal((473977420, 40f), (items[2].x, items[2].z));
            // The accept ACK completes the upload; reaching item 1 then makes item 2 the goal.
            v.to_fmu(MAVLINK_MSG_ID.MISSION_ACK, new mavlink_mission_ack_t { target_system = gcs, type = MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED });
            v.to_fmu(MAVLINK_MSG_ID.MISSION_ITEM_REACHED, new mavlink_mission_item_reached_t { seq = 1 });

            // The state follows (the goal on the next FMU cycle): loaded, waypoint 1 reached, flying to 2.
            var state = v.at_server<mavlink_taldalix_state_copter_t>(s => s.mission_sequence == 1 && s.fly == 1);
            Assert.Equal((sbyte)APMMissionState.LOADED, state.mission_upload);
            Assert.Equal("M-1", Encoding.ASCII.GetString(state.mission_id).TrimEnd('\0'));
            // Destination is waypoint 2, with altitude 40000 as sent in param7.
            Assert.Equal((473977420, 40000), (state.destination_latitude, state.destination_altitude_ahl));

            // After loading, each further ACK result is reported as its own text: DENIED as
            // "Mission: Denied".
            v.to_fmu(MAVLINK_MSG_ID.MISSION_ACK, new mavlink_mission_ack_t { target_system = gcs, type = MAV_MISSION_RESULT.MAV_MISSION_DENIED });
            Assert.NotNull(v.at_server<mavlink_taldalix_message_t>(m => m.text == "Mission: Denied"));
            // ERROR is reported as "Geofence Position Breach".
            v.to_fmu(MAVLINK_MSG_ID.MISSION_ACK, new mavlink_mission_ack_t { target_system = gcs, type = MAV_MISSION_RESULT.MAV_MISSION_ERROR });
            Assert.NotNull(v.at_server<mavlink_taldalix_message_t>(m => m.text == "Geofence Position Breach"));
        }

        [Fact]
        public void the_parameter_hash_depends_on_the_values_not_their_order()
        {
            // Same values in a different key order, with rtl_alt a double here and an int in b.
            var a = new Dictionary<string, object> { ["fence_radius"] = 300, ["rtl_alt"] = 1500.0, ["mavpackettype"] = "TALDALIX_PARAM_COPTER" };
            var b = new Dictionary<string, object> { ["mavpackettype"] = "TALDALIX_PARAM_COPTER", ["rtl_alt"] = 1500, ["fence_radius"] = 300 };
            byte[] hash = TaldalixParams.ArcParameters.hashParameter(a);

            // The hash is 16 bytes.
            Assert.Equal(16, hash.Length);
            Assert.Equal(hash, TaldalixParams.ArcParameters.hashParameter(b));
            // Changing one value must change the hash.
            b["fence_radius"] = 150;
            Assert.NotEqual(hash, TaldalixParams.ArcParameters.hashParameter(b));
        }
    }
}
