/*
 * Tests call Program's jobs and link set-up methods directly and stand up loopback UDP sockets and
 * HttpListener instances to play the flight controller, the GCS links, the ATAK receiver and the
 * server API. Settings come from TestWire.settings with per-test overrides; they are either passed
 * to a job as three files or appended to the process-wide config singleton. Assertions read what
 * the peers received, the shared TestLog queue or captured console output. The xUnit collection
 * keeps these tests from running in parallel with others in it, because Program, the config and
 * the server link are all static state that each test reuses.
 */
using System.Collections.Concurrent;
using System.CommandLine;
using System.CommandLine.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;
using Xunit;
using static IxneMex.Mavlink.MAVLink;
using static miriRel.Tests.TestWire;

namespace miriRel.Tests
{
    /// <summary>
    /// The core jobs (help, ifaces, reset_seq, start) through Program's own code, and the link
    /// set-up, stream selection and video-info branches they rest on. Ports 15100-15299.
    /// </summary>
    [Collection("miriRel")]
    public class CoreTests
    {
        /// <summary>
        /// Shared static queue; a test that asserts on it clears it first, or a line logged by an
        /// earlier test could satisfy the check.
        /// </summary>
        private static ConcurrentQueue<string> log_lines => TestLog.log_lines;


        /// <summary>
        /// Substring match over every line logged so far, so a fragment only needs to appear
        /// somewhere in a line.
        /// </summary>
        private static bool logged(string fragment)
        {
            return log_lines.Any(l => l.Contains(fragment));
        }

        /// <summary>
        /// Adds each file to the config singleton, for tests that call a link set-up method instead
        /// of a job that takes the files.
        /// </summary>
        private static void append(FileInfo[] files)
        {
            foreach (FileInfo f in files)
                taldalixConfig.GetInstance().AppendConfigFile(f.FullName);
        }

        /// <summary>
        /// Binds to a fixed loopback port; binding a port that is still in use throws
        /// SocketException, so every test picks ports no other test binds.
        /// </summary>
        private static UdpClient udp(int port)
        {
            return new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        [Fact]
        public async Task help_lists_commands_with_version_and_build_date()
        {
            // GetCmdLineHandler is private and static, so it is reached by reflection and invoked
            // with no target and no arguments.
            var root = (RootCommand)typeof(Program).GetMethod("GetCmdLineHandler", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var console = new TestConsole();

            // TestConsole captures what the parser writes for --help, so the text can be checked
            // without touching the real console.
            await root.InvokeAsync("--help", console);

            string help = console.Out.ToString();
            // The version must be dot-separated digits and the build date must be in YYYY-MM-DD
            // form, ending in a full stop.
            Assert.Matches(@"Version: \d+(\.\d+)* built on \d{4}-\d{2}-\d{2}\.", help);
            // (?m) lets ^ match at each line start, so a command counts only as an indented entry
            // followed by whitespace, not as a word inside another line's description.
            foreach (string cmd in new[] { "start", "ifaces", "upload_image", "sat", "mmcli", "gimbal", "reset_seq",
                "upload_image_dir", "upload_procimage_dir", "work" })
                Assert.Matches(@"(?m)^\s+" + cmd + @"\s", help);
        }

        [Fact]
        public void ifaces_lists_the_loopback_interface()
        {
            // Restored in finally so that a throwing call does not leave later tests writing into
            // this StringWriter.
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.ShowInterfaceSummary();
            }
            finally
            {
                Console.SetOut(original);
            }
            // Expects the loopback interface to be named lo, as on Linux.
            Assert.Contains("Name: lo", output.ToString());
            Assert.Contains("127.0.0.1", output.ToString());
        }

        [Fact]
        public void reset_seq_posts_each_serial_and_resets_the_boot_counter()
        {
            // The server address points at the listener below; BootCounter starts at 7 so the
            // reset to 0 can be seen.
            FileInfo[] files = settings(taldalix: new { SERVER_ADDRESS = "http://127.0.0.1:15180", DEVICE_TOKEN = "t0k", BootCounter = 7 });
            var posted = new ConcurrentQueue<string>();
            // When the using disposes the listener at the end of the test, GetContext throws and
            // the loop returns.
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:15180/");
            listener.Start();
            _ = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // Method, path, Authorization header and SerialNumber are joined into one
                    // string so a single sequence comparison checks all four.
                    posted.Enqueue(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.Headers["Authorization"] + " " + (string)JObject.Parse(body)["SerialNumber"]);
                    byte[] answer = Encoding.UTF8.GetBytes("{\"Status\":\"OK\"}");
                    ctx.Response.OutputStream.Write(answer);
                    ctx.Response.Close();
                }
            });

            // files[1] is the file that holds BootCounter, read back below.
            Program.ResetSequenceCounter(files[0], files[1], files[2]);

            // The platform serial comes first, then each sensor serial; Assert.Equal on sequences
            // checks both the order and the count of POSTs.
            var serials = new List<string> { taldalixConfig.GetInstance().appConfig["TALDALIX_SERIAL_NUMBER"] };
            serials.AddRange(SensorManager.GetSensorSerialNumbers());
            Assert.Equal(serials.Select(s => "POST /api/ResetSequenceNumber Bearer t0k " + s), posted);
            // After the POSTs succeed, the counter is written back to the settings file as 0.
            Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(files[1].FullName))["BootCounter"]);
        }

        [Fact]
        public void reset_seq_with_the_server_down_logs_each_failure_and_keeps_the_boot_counter()
        {
            // No listener runs on 15181, so every POST fails.
            FileInfo[] files = settings(taldalix: new { SERVER_ADDRESS = "http://127.0.0.1:15181", BootCounter = 7 });
            log_lines.Clear();

            Program.ResetSequenceCounter(files[0], files[1], files[2]);

            Assert.True(logged("ResetSequenceNumber(2). Serial Number:" + taldalixConfig.GetInstance().appConfig["TALDALIX_SERIAL_NUMBER"]));
            foreach (string serial in SensorManager.GetSensorSerialNumbers())
                Assert.True(logged("ResetSequenceNumber(2). Serial Number:" + serial));
            // A failed reset leaves the stored counter at 7.
            Assert.Equal(7, (int)JObject.Parse(File.ReadAllText(files[1].FullName))["BootCounter"]);
        }

        [Fact]
        public async Task start_relays_fmu_and_gcs_and_answers_the_video_request()
        {
            // FMU_SERIAL is given as a bare UDP port, and each TELEM link as
            // "interface,host:port".
            FileInfo[] files = settings(
                proxy: new { FMU_SERIAL = "15150", TELEM_LOS = "lo,127.0.0.1:15160", TELEM_BACKUP = "lo,127.0.0.1:15170", ATAK_HOST = "127.0.0.1", ATAK_PORT = 15169, OnboardSensors = "" },
                taldalix: new { TALDALIX_SERVER_HOST = "127.0.0.1", TALDALIX_SERVER_PORT = 15190 });
            using UdpClient fmu = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)), los = udp(15160), backup = udp(15170), atak = udp(15169);
            // Server link and platform made afresh from these settings, whatever ran before.
            Taldalix.Shutdown();
            // Both are shut down before Start so it builds new instances from these settings.
            taldalixCommMgr.Shutdown();
            // A new token source is needed because an earlier run may have cancelled the static
            // one; cancelling it below is what ends Start.
            Program.cancellationSource = new CancellationTokenSource();
            // Start blocks until cancelled, so it runs on a pool thread; its exit code is checked
            // at the end.
            Task<int> start = Task.Run(() => Program.Start(files[0], files[1], files[2]));

            // The FMU talks until the relay is up; HEARTBEAT and position reach both GCS links.
            byte[] heartbeat = frame(MAVLINK_MSG_ID.HEARTBEAT, new mavlink_heartbeat_t { type = MAV_TYPE.QUADROTOR, autopilot = MAV_AUTOPILOT.ARDUPILOTMEGA }, 1, 1);
            // lat and lon are in 1e7 degrees: 473977418 becomes 47.3977418, which the CoT check
            // looks for. alt is in millimetres, so 488000 is 488 m.
            byte[] position = frame(MAVLINK_MSG_ID.GLOBAL_POSITION_INT, new mavlink_global_position_int_t { lat = 473977418, lon = 85455938, alt = 488000 }, 1, 1);
            using var talking = new CancellationTokenSource();
            // The FMU repeats every 200 ms because frames sent before the relay has bound port
            // 15150 are lost.
            _ = Task.Run(async () =>
            {
                while (!talking.IsCancellationRequested)
                {
                    fmu.Send(heartbeat, new IPEndPoint(IPAddress.Loopback, 15150));
                    fmu.Send(position, new IPEndPoint(IPAddress.Loopback, 15150));
                    await Task.Delay(200);
                }
            });
            IPEndPoint relay = null;
            // receive hands over the sender's endpoint; the GCS frames below go back to that relay
            // socket.
            Assert.NotNull(receive(los, m => m.payload is mavlink_heartbeat_t, s => relay = s));
            Assert.NotNull(receive(backup, m => m.payload is mavlink_global_position_int_t));

            // One CoT event per position, for the platform serial.
            var cot = await atak.ReceiveAsync().WaitAsync(wait);
            // Decoded as UTF-8 text because CoT arrives as XML, not as MAVLink.
            string xml = Encoding.UTF8.GetString(cot.Buffer);
            Assert.Contains("uid=\"" + taldalixConfig.GetInstance().appConfig["TALDALIX_SERIAL_NUMBER"] + "\"", xml);
            Assert.Contains("lat=\"47.3977418", xml);

            // A GCS frame reaches the FMU.
            los.Send(frame(MAVLINK_MSG_ID.PARAM_SET, new mavlink_param_set_t { target_system = 1, param_id = "RTL_ALT", param_value = 3000 }), relay);
            // The null-conditional chain turns a receive timeout (null) into a failed comparison
            // instead of a NullReferenceException.
            Assert.Equal("RTL_ALT", (receive(fmu, m => m.payload is mavlink_param_set_t)?.payload as mavlink_param_set_t)?.param_id);

            // REQUEST_MESSAGE(VIDEO_STREAM_INFORMATION) for component 191: COMMAND_ACK, then the LOS stream.
            los.Send(frame(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t
            {
                command = MAV_CMD.REQUEST_MESSAGE, param1 = (float)MAVLINK_MSG_ID.VIDEO_STREAM_INFORMATION, param3 = 5600, target_system = 1, target_component = 191
            }), relay);
            var order = new List<TaldalixMessage>();
            // Records both the ack and the stream information, stopping at the stream information;
            // the first entry being the ack proves the ack was sent first.
            receive(los, m => { if (m.payload is mavlink_command_ack_t || m.payload is mavlink_video_stream_information_t) order.Add(m); return m.payload is mavlink_video_stream_information_t; });
            Assert.IsType<mavlink_command_ack_t>(order.First().payload);
            var info = (mavlink_video_stream_information_t)order.Last().payload;
            // uri is a fixed-size NUL-padded byte array, so the padding is trimmed; port 5600 is
            // the one given in param3.
            Assert.Equal("udp://127.0.0.1:5600", Encoding.ASCII.GetString(info.uri).TrimEnd('\0'));

            talking.Cancel();
            Program.cancellationSource.Cancel();
            Assert.Equal(0, await start.WaitAsync(wait));
            // After Start returns, the platform singleton has been cleared.
            Assert.Null(Taldalix.GetInstance());
        }

        /// <summary>
        /// Ctrl+C reaches both the console's and the SIGINT handler: start ends cleanly with 0.
        /// </summary>
        [Fact]
        public void ctrl_c_ends_start_with_its_cleanup()
        {
            // Separate ports from the in-process start test, so the child process does not collide
            // with sockets still bound there.
            FileInfo[] files = settings(
                proxy: new { FMU_SERIAL = "15250", TELEM_LOS = "lo,127.0.0.1:15251", TELEM_BACKUP = "lo,127.0.0.1:15252", ATAK_PORT = 15253, OnboardSensors = "" },
                taldalix: new { TALDALIX_SERVER_PORT = 15254 });
            // Runs the built executable as its own process, so the SIGINT reaches miriRel and not
            // the test host.
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "miriRel"))
            {
                WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (string arg in new[] { "-p", files[0].FullName, "-m", files[1].FullName, "-v", files[2].FullName, "start" })
                info.ArgumentList.Add(arg);
            using Process start = Process.Start(info);
            // stderr is drained asynchronously so a full pipe cannot stall the child while stdout
            // is being read.
            Task<string> errors = start.StandardError.ReadToEndAsync();
            string line;
            // Waits for this line so the signal arrives only after the child has printed it.
            while ((line = start.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening for other keyboard commands"))
                ;

            // kill -INT delivers SIGINT, as Ctrl+C would; WaitForExit here waits for the kill
            // command, not for miriRel.
            Process.Start("kill", "-INT " + start.Id).WaitForExit();
            // ReadToEnd returns once the child closes stdout on exit, so it captures the shutdown
            // messages.
            string output = start.StandardOutput.ReadToEnd();

            Assert.True(start.WaitForExit((int)wait.TotalMilliseconds));
            Assert.Equal(0, start.ExitCode);
            Assert.Contains("Program exiting with code 0", output);
            Assert.DoesNotContain("Unhandled exception", errors.Result);
        }

        /// <summary>
        /// Each row uses its own port. An empty or missing interface name before the comma, or a
        /// value with no comma at all, produces a different error.
        /// </summary>
        [Theory]
        [InlineData("TELEM_LOS", "nosuch0,127.0.0.1:15200", "Invalid Interface name in TELEM_LOS: nosuch0")]
        [InlineData("TELEM_LOS", ",239.1.2.4:15201", "Valid TELEM_LOS Interface required for MULTICAST")]
        [InlineData("TELEM_LOS", ",255.255.255.255:15202", "Valid TELEM_LOS Interface required for BROADCAST")]
        [InlineData("TELEM_BACKUP", ",127.0.0.1:15203", "Invalid Interface name in TELEM_BACKUP: ")]
        [InlineData("TELEM_BACKUP", "127.0.0.1:15204", "in main processing TELEM_BACKUP")]
        public void telem_link_errors_are_logged(string key, string value, string error)
        {
            log_lines.Clear();
            // A dictionary is used so the key name can vary by row.
            append(settings(proxy: new Dictionary<string, string> { { key, value } }));

            if (key == "TELEM_LOS")
                Program.Start_TELEM_Interface();
            else
                Program.Start_TELEM_BACKUP_Interface();

            Assert.True(logged(error));
        }

        /// <summary>
        /// Sends one datagram per stream mode; the "end" marker, sent to all links last, ends each
        /// link's reading, so what a link did not get is known without waiting for silence.
        /// </summary>
        [Fact]
        public void streams_go_to_the_links_the_stream_mode_selects()
        {
            // The LOS link has an empty interface name and a unicast address; the backup link
            // names lo.
            append(settings(proxy: new { TELEM_LOS = ",127.0.0.1:15210", TELEM_BACKUP = "lo,127.0.0.1:15211" }));
            using UdpClient los = udp(15210), backup = udp(15211);
            Program.Start_TELEM_Interface();
            Program.Start_TELEM_BACKUP_Interface();
            // currentStreaming is private and its enum type is not referenced here, so Enum.Parse
            // uses the field's own type.
            FieldInfo mode = typeof(Program).GetField("currentStreaming", BindingFlags.NonPublic | BindingFlags.Static);

            // Trace: in LOS_ONLY mode "LOS_ONLY" should reach only los, and in CELL_ONLY mode
            // "CELL_ONLY" only backup; "end" is then sent in ALL mode to both links.
            foreach (string m in new[] { "LOS_ONLY", "CELL_ONLY" })
            {
                mode.SetValue(null, Enum.Parse(mode.FieldType, m));
                Program.sendUDPtoGCS(Encoding.ASCII.GetBytes(m));
            }
            mode.SetValue(null, Enum.Parse(mode.FieldType, "ALL"));
            Program.sendUDPtoGCS(Encoding.ASCII.GetBytes("end"));

            Assert.Equal(new[] { "LOS_ONLY" }, read_until_end(los));
            Assert.Equal(new[] { "CELL_ONLY" }, read_until_end(backup));
        }

        /// <summary>
        /// Collects datagrams in arrival order until "end"; each receive must finish within wait,
        /// or the test fails.
        /// </summary>
        private static List<string> read_until_end(UdpClient client)
        {
            var got = new List<string>();
            while (true)
            {
                var task = client.ReceiveAsync();
                // Task.Wait with a timeout returns false instead of throwing when nothing arrives.
                Assert.True(task.Wait(wait));
                string text = Encoding.ASCII.GetString(task.Result.Buffer);
                if (text == "end")
                    return got;
                got.Add(text);
            }
        }

        /// <summary>
        /// Port 5601 matches the backup/MAVPN port and expects the MAVPN bitrate of 500000; port
        /// 5999 matches no configured port and expects an empty uri with bitrate 2000.
        /// </summary>
        [Theory]
        [InlineData(5601, "udp://127.0.0.1:5601", 500000u)]
        [InlineData(5999, "", 2000u)]
        public void video_info_names_the_los_or_backup_stream_the_port_selects(int port, string uri, uint bitrate)
        {
            append(settings(proxy: new { TELEM_LOS = ",127.0.0.1:15220" }, video: new { LOS_PORT = 5600, BACKUP_PORT = 5601, MAVPN_PORT = 5601, LOS_BITRATE = 2000000, MAVPN_BITRATE = 500000 }));
            using UdpClient los = udp(15220);
            Program.Start_TELEM_Interface();

            // sendVideoInfoMsg is private, so it is called by reflection with the port boxed in an
            // argument array.
            typeof(Program).GetMethod("sendVideoInfoMsg", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { port });

            var info = (mavlink_video_stream_information_t)receive(los, m => m.payload is mavlink_video_stream_information_t).payload;
            // uri may be null when no stream is named; an empty array keeps GetString from
            // throwing.
            Assert.Equal(uri, Encoding.ASCII.GetString(info.uri ?? new byte[0]).TrimEnd('\0'));
            Assert.Equal(bitrate, info.bitrate);
        }
    }
}
