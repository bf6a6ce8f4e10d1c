/*
 * Runs a MAVLink relay between a flight controller and ground links, plus a set of maintenance and
 * test subcommands, all chosen from the command line. Most subcommands first load three
 * configuration files into the shared configuration singleton, then do one job: relay telemetry,
 * upload images, reset a server sequence counter, drain workflows, or poll satellite, modem and
 * gimbal hardware in an endless test loop. In the relay, bytes from the flight controller (serial
 * port or UDP listener) feed the serial parser. That parser's handler fans each message out to the
 * ground links, the gimbal and the atakCOT endpoint. Bytes from the ground links feed the network
 * parser, whose handler writes every message back to the flight controller and answers
 * video-stream requests aimed at component 191. All state is static and shared by these handlers:
 * the connection objects, the link kind chosen at startup and the streaming mode switched by
 * keystrokes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NLog;
using System.Net.Http;
using System.Threading.Tasks;
using System.CommandLine;
using System.CommandLine.Invocation;
using Microsoft.Extensions.Hosting;
using System.Device.Gpio;
using Microsoft.Extensions.DependencyInjection;

namespace miriRel
{
    public class Program
    {
        /// <summary>
        /// Shared class logger; most methods below shadow it with a local logger taken from the
        /// same LogManager call.
        /// </summary>
        public static Logger logger = LogManager.GetCurrentClassLogger();

        // MAVLink parser used to decode messages received from the serial port.
        static TaldalixParser taldalixParserSerial = new TaldalixParser();
        // MAVLink parser used to decode messages received from the network interface.
        static TaldalixParser taldalixParserNetwork = new TaldalixParser();

        // Connection to the flight controller, either serial or UDP
        private static SerialPort mySerialPort;
        /// <summary>
        /// Start_FMU_Interface sets exactly one of mySerialPort and fmu_in_udp, depending on
        /// whether FMU_SERIAL parses as an integer. Every write path tests mySerialPort first and
        /// only falls back to the UDP listener when no serial port was created.
        /// </summary>
        private static UDPListener fmu_in_udp;

        // Telemetry links to the Ground Control Station
        private static UDP_Connection los_udp;
        /// <summary>
        /// The LOS link is held in either los_udp or los_udp_mcast, and losConnection records which
        /// one sendUDPtoGCS must use.
        /// </summary>
        private static UDPMulticastConnection los_udp_mcast;
        /// <summary>
        /// The backup link follows the same pattern as LOS: backupConnection says whether
        /// backup_udp or backup_udp_mcast carries it.
        /// </summary>
        private static UDP_Connection backup_udp;
        private static UDPMulticastConnection backup_udp_mcast;

        // ATAK endpoint and last known position
        private static ATAKCoT atakCOT;
        /// <summary>
        /// Last reported position kept as strings, in degrees for latitude and longitude and metres
        /// for altitude, converted from GLOBAL_POSITION_INT in taldalixSerialMsgHandler.
        /// </summary>
        private static string Latitude;
        private static string Longitude;
        private static string Altitude;
        /// <summary>
        /// Position reports to the atakCOT endpoint are skipped while this stays null.
        /// </summary>
        public static string atakSerialNumber;

        /// <summary>
        /// Chosen by the TELEM start methods from the destination address: multicast gives MCAST,
        /// broadcast gives BCAST, anything else gives UNICAST. BCAST and UNICAST both send through
        /// a UDP_Connection, while MCAST sends through a UDPMulticastConnection.
        /// </summary>
        private enum connectionType
        {
            /// <summary>
            /// NONE means the link was never configured or setup returned before choosing a kind,
            /// so sendUDPtoGCS sends nothing on it.
            /// </summary>
            NONE,
            UNICAST,
            BCAST,
            MCAST,
        }

        /// <summary>
        /// Selects which ground links sendUDPtoGCS writes to: LOS_ONLY uses only the LOS link,
        /// CELL_ONLY uses only the backup link, and ALL uses both.
        /// </summary>
        private enum streamStatus
        {
            ALL,
            LOS_ONLY,
            CELL_ONLY
        }

        /// <summary>
        /// Both links start as NONE and stay that way when their config key is absent or setup
        /// returns early, for example on an unknown interface name.
        /// </summary>
        private static connectionType losConnection = connectionType.NONE;
        private static connectionType backupConnection = connectionType.NONE;

        /// <summary>
        /// Cancelled by the Escape key in Start and by the ProcessExit handler after a SIGINT;
        /// Start's polling loop watches its token.
        /// </summary>
        public static CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Completed by every signal handler in Main; Start returns 0 as soon as it sees the task
        /// complete. TrySetResult is used throughout so that a second signal on an already
        /// completed task does not throw.
        /// </summary>
        public static TaskCompletionSource tcs = new TaskCompletionSource();
        /// <summary>
        /// Lets the ProcessExit handler tell a normal exit from one that follows a Ctrl+C.
        /// </summary>
        public static Boolean sigintReceived = false;

        // From Filesystem to host and start app
        private static IHost appHost = null;

        /// <summary>
        /// Message IDs forwarded from the flight controller to the gimbal. taldalixSerialMsgHandler
        /// casts each message_id to byte before the lookup, so only the low eight bits of the ID
        /// are compared.
        /// </summary>
        private static List<byte> gimbalPassThruMessages = new List<byte> { 
            1,  // MAVLink1 HEARTBEAT
            2,  // MAVLink1 SYS_STATUS
            30, // MAVLINK1 ATTITUDE
            33, // MAVLINK1 GLOBAL_POSITION_INT
            24, // MAVLINK1 GPS_RAW_INT
            0,  // MAVLINK2 HEARTBEAT
            74  // MAVLINK2 VFR_HUD
        };

        // Called when the TaldaLix shim is pushed NO=default, LOS_ONLY, or CELL_ONLY
        private static streamStatus currentStreaming = streamStatus.ALL;

        public Action<byte[]> BackgroundTask { get; private set; }

        /// <summary>
        /// Builds the command tree. CommandHandler.Create binds options to handler parameters by
        /// name, ignoring dashes and case, so --proxy-config fills proxyconfig. Renaming a handler
        /// parameter or an option silently breaks that binding.
        /// </summary>
        private static RootCommand GetCmdLineHandler()
        {
            // Create a root command with all command line options and handler
            var rootCommand = new RootCommand("")
            {
                new Option<FileInfo>(
                    new string[] { "--proxy-config", "-p" },
                    () => new FileInfo("./miriRel.conf"),
                    "The miriRel configuration file used to define telemetry endpoints, ArduPilot connection info and the ATAK host."
                    ),
                new Option<string>(
                    new string[] { "--taldalix-config", "-m" },
                    () => "./taldalix.conf",
                    "The taldalix configuration file"
                    ),
                new Option<string>(
                    new string[] { "--video-config", "-v" },
                    () => "./video.conf",
                    "The video configuration file"
                    )
        };

            // The help text carries the entry assembly version and the build date taken from the
            // project resources.
            rootCommand.Name = "miriRel";
            rootCommand.Description = "miriRel is a ArduPilot supervisor that communicates with the TaldaLix server to receive commands and transmit state. ArduPilot telemetry can be sent out over one or two additional interfaces defined in the miriRel.conf file. "
                + string.Format("Version: {0} built on {1}.",
                    System.Reflection.Assembly.GetEntryAssembly().GetName().Version, miriRel.Properties.Resources.BuildDate);

            #region miriRel start
            // Create a start command with a handler
            var startCmd = new Command("start")
            {
                Description = "Take control of the platform"
            };

            // start runs the long-lived relay; its three FileInfo parameters come from the config
            // options by name.
            startCmd.Handler = CommandHandler.Create<FileInfo, FileInfo, FileInfo>(Start);

            // Add the command to the root command
            rootCommand.AddCommand(startCmd);
            #endregion

            #region miriRel ifaces
            // Create an interfaces command with a handler
            var ifacesCmd = new Command("ifaces")
            {
                Description = "List the network interfaces that are UP"
            };

            // ifaces only reads the local adapter list and loads no configuration.
            ifacesCmd.Handler = CommandHandler.Create(() => ShowInterfaceSummary());

            // Add the command to the root command
            rootCommand.AddCommand(ifacesCmd);
            #endregion

            #region miriRel upload_image
            // Create an upload_image command with options and a handler
            var uploadImgCmd = new Command("upload_image")
                {
                    new Option<FileInfo>(new string[] { "--image", "-i" },
                        description: "The image filename to upload to the Taldalix Server located at DORDELOR Net.")
                    { IsRequired = true }
                }
            // Because --image is required, the parser rejects upload_image without it before
            // UploadImage is called.
            ;
            uploadImgCmd.Description = "Upload an image to the TaldaLix Server";
            // The fourth FileInfo parameter, image, is bound from --image; the first three are the
            // configuration files.
            uploadImgCmd.Handler =
                CommandHandler.Create<FileInfo, FileInfo, FileInfo, FileInfo>(UploadImage);

            // Add the command to the root command
            rootCommand.AddCommand(uploadImgCmd);
            #endregion

            #region miriRel sat
            // Create a sat command with options and a handler
            var satCmd = new Command("sat")
                {
                    new Option<int>("--cmd", ()=> 0, "Test Number"),
                }
            ;
            satCmd.Description = "Test Satellite Connection";
            // sat runs TestSatellite, which loops until an exception is thrown; the --cmd value
            // defaults to 0.
            satCmd.Handler = CommandHandler.Create<int>(TestSatellite);

            // Add the command to the root command
            rootCommand.AddCommand(satCmd);
            #endregion

            #region miriRel mmcli
            // Create a mmcli command with options and a handler
            var mmcliCmd = new Command("mmcli")
                {
                    new Option<int>("--cmd", ()=> 0, "Test Number"),
                }
            ;
            mmcliCmd.Description = "Test MMCLI Status";
            // mmcli runs TestMMCLI, which polls the modem every ten seconds without end.
            mmcliCmd.Handler = CommandHandler.Create<int>(TestMMCLI);

            // Add the command to the root command
            rootCommand.AddCommand(mmcliCmd);
            #endregion

            #region miriRel gimbal
            // Create a gimbal command with options and a handler
            var gimbalTestCmd = new Command("gimbal")
                {
                    new Option<int>("--cmd", ()=> 0, "Test Number"),
                }
            ;
            gimbalTestCmd.Description = "Test Gimbal Status";
            // gimbal runs Test_GIMBAL, which loads configuration from fixed file names in the
            // working directory instead of the options.
            gimbalTestCmd.Handler = CommandHandler.Create<int>(Test_GIMBAL);

            // Add the command to the root command
            rootCommand.AddCommand(gimbalTestCmd);
            #endregion

            #region miriRel reset_seq
            // Create a reset_seq command with a handler
            var resetSeqCmd = new Command("reset_seq")
            {
                Description = "Ask the TaldaLix server to reset the bootcounter"
            };

            // reset_seq loads the configuration and posts one reset request per known serial
            // number.
            resetSeqCmd.Handler = CommandHandler.Create<FileInfo, FileInfo, FileInfo>(ResetSequenceCounter);

            // Add the command to the root command
            rootCommand.AddCommand(resetSeqCmd);
            #endregion

            #region upload_image_dir fileinfo options

            // Create an upload_image_dir command with options and a handler
            var uploadImgDirCmd = new Command("upload_image_dir")
                {
                    new Option<string>(new string[] { "--image-dir" },
                        ()=>{return "./images"; },
                        description: "A directory of geo-tagged images to upload to TaldaLix."),
                    new Option<string>(new string[] { "--prefix" },
                        ()=>{return "Taldalix"; },
                        description: "The annotation prefix, appended with image datetime (i.e. 20210908T133734)")
                }
            ;
            uploadImgDirCmd.Description = "Upload a directory of images to the TaldaLix Server";
            // The two string parameters, imagedir and prefix, bind from --image-dir and --prefix,
            // which default to ./images and Taldalix.
            uploadImgDirCmd.Handler =
                CommandHandler.Create<FileInfo, FileInfo, FileInfo, string, string>(UploadImageDirectory);

            // Add the command to the root command
            rootCommand.AddCommand(uploadImgDirCmd);
            #endregion

            #region upload_procimage_dir fileinfo options

            // Create an upload_procimage_dir command with options and a handler
            uploadImgDirCmd = new Command("upload_procimage_dir")
                {
                    new Option<string>(new string[] { "--image-dir" },
                        ()=>{return "./images"; },
                        description: "A directory of geo-tagged images to upload to TaldaLix."),
                    new Option<string>(new string[] { "--prefix" },
                        ()=>{return "Taldalix"; },
                        description: "The annotation prefix, appended with image datetime (i.e. 20210908T133734)")
                }
            // The uploadImgDirCmd variable is reused here; the previous command object was already
            // added to the root, so reassigning the variable leaves that command in place.
            ;
            uploadImgDirCmd.Description = "Upload a directory of PROCESSED images to the TaldaLix Server";
            // Same options as upload_image_dir, but the handler reads detection results from a
            // labels folder instead of starting upload workflows.
            uploadImgDirCmd.Handler =
                CommandHandler.Create<FileInfo, FileInfo, FileInfo, string, string>(UploadProcessedImageDirectory);

            // Add the command to the root command
            rootCommand.AddCommand(uploadImgDirCmd);
            #endregion

            #region miriRel work
            // Create a work command with a handler
            var workCmd = new Command("work")
            {
                Description = "Continue process any queued up Workflows remaining in the Database."
            };

            // work starts the workflow manager and then waits on the console so that queued
            // workflows can run.
            workCmd.Handler = CommandHandler.Create<FileInfo, FileInfo, FileInfo>(ProcessWorkflows);

            // Add the command to the root command
            rootCommand.AddCommand(workCmd);
            #endregion

            return rootCommand;
        }

        // From Filesystem to host and start app
        public static async Task<int> Main(params string[] args)
        {
            // Any exception escaping the handlers or setup is printed and turned into exit code 1.
            try
            {
                // Setting ea.Cancel keeps .NET from killing the process on Ctrl+C; completing tcs
                // lets Start's loop return normally so its finally block can shut services down.
                Console.CancelKeyPress += (_, ea) =>
                {
                    // Tell .NET to not terminate the process
                    ea.Cancel = true;
                    Console.WriteLine("Received SIGINT (Ctrl+C)");
                    tcs.TrySetResult();
                    sigintReceived = true;
                };
                // ProcessExit fires on every process exit, including the Environment.Exit call
                // below. Without a prior Ctrl+C it only completes tcs. After one it also cancels
                // the token, stops the host and runs CleanupAndExit, which can then run a second
                // time after Start's own finally.
                AppDomain.CurrentDomain.ProcessExit += (_, _) =>
                {
                    if (!sigintReceived)
                    {
                        Console.WriteLine("Exiting Application.");
                        tcs.TrySetResult();
                        return;
                    }
                    Console.WriteLine("Received SIGTERM, ignoring it because already processed SIGINT");
                    cancellationSource.Cancel();
                    appHost?.StopAsync();
                    CleanupAndExit();
                };

                // Linux signals shows up as POSIX signals in .NET
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // The handler leaves context.Cancel false, so the runtime's default handling
                    // of the signal still follows once tcs has been completed.
                    PosixSignalRegistration.Create(PosixSignal.SIGINT, context =>
                    {
                        logger.Info("Received SIGINT, terminating application");
                        tcs.TrySetResult();
                    });

                    // SIGTERM is handled the same way as SIGINT: log, complete tcs, and let
                    // default handling continue.
                    PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
                    {
                        logger.Info("Received SIGTERM, terminating application");
                        tcs.TrySetResult();
                    });
                }

                // InvokeAsync runs the one handler the arguments select; an int-returning handler
                // supplies the exit code, and void handlers give 0.
                int exitcode = await GetCmdLineHandler().InvokeAsync(args);
                logger.Info("Program exiting with code {0}", exitcode);
                // Environment.Exit ends the process even while other threads are still running, so
                // anything still flushing gets only this two-second pause.
                System.Threading.Thread.Sleep(2000);
                Environment.Exit(exitcode);
                // Environment.Exit does not return; this line only satisfies the method's return
                // type.
                return exitcode;
            }
            catch (Exception e)
            {
                Console.WriteLine("Fatal Unhandled {0} in Main. {1}", e.GetType(), e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Checks that the three files exist, forces the configuration singleton to build, then
        /// appends the files in a fixed order. Every failure ends the process with exit code 1
        /// instead of throwing, so callers never get an error back and can assume configuration is
        /// loaded when it returns.
        /// </summary>
        public static void LoadConfiguration(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            // Ensure that we have all our configuration files!
            if (!proxyconfig.Exists || !taldalixconfig.Exists || !videoconfig.Exists)
            {
                // Any single missing file is enough to stop; the log does not say which one.
                logger.Error("One or more configuration files are missing.");
                Environment.Exit(1);
            }

            // Force Populate appsettings.json, will throw if not found.
            try
            {
                // Reading appConfig only forces the singleton to load its base settings; the value
                // itself is discarded.
                IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;
            }
            catch (Exception)
            {
                Utils.WriteLog("Error loading appsettings.json, aborting...", true);
                Environment.Exit(1);
            }

            Utils.WriteLog("<><><><><><><>  Starting miriRel  <><><><><><><>", true);


            // Load the primary config, then append the taldalix and video configs
            try
            {
                // The inner catch exits on an append failure; the outer catch only sees exceptions
                // raised outside the three appends.
                try
                {
                    // Files are appended in this fixed order: proxy, then taldalix, then video.
                    taldalixConfig.GetInstance().AppendConfigFile(proxyconfig.FullName);
                    taldalixConfig.GetInstance().AppendConfigFile(taldalixconfig.FullName);
                    taldalixConfig.GetInstance().AppendConfigFile(videoconfig.FullName);

                }
                catch (Exception e)
                {
                    Logging.WriteError("Error loading a config file. " + e.Message);
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog("Error loading the config files " + ex.Message, true);
                Environment.Exit(1);
            }

        }

        // This is the top-level entry point when runing the system interactively.
        // We'll load up the config files, create the interface handler to the dsPIC,
        // and create the udp_server to manage network communications.
        public static int Start(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig)
        {
            // Each handler that runs a job works against the same static state, so Start is meant
            // to run once per process.
            Logger logger = LogManager.GetCurrentClassLogger();
            // Token from the shared source, polled once per loop pass below.
            CancellationToken ct = cancellationSource.Token;

            try
            {
                // First load all the config files we need.
                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);

                // When WAIT_FOR_DEBUGGER is true, startup blocks until a line is read from
                // standard input.
                if (taldalixConfig.GetInstance().GetConfigBool("WAIT_FOR_DEBUGGER", false))
                {
                    logger.Error("Waiting for User to Attach Debugger, or Return to continue.");
                    Console.ReadLine();
                }

                // Set up the Mavlink parser on messages coming from the serial port and network interfaces.
                // Each time a message is received, the function defined back in this file will be called.
                taldalixParserSerial.PacketReceived += taldalixSerialMsgHandler;
                // The handlers are subscribed before any interface opens, so the first bytes
                // parsed already reach them. Calling Start a second time would add a second
                // subscription, and every message would then be forwarded twice.
                taldalixParserNetwork.PacketReceived += taldalixNetworkMsgHandler;

                // Start the telemetry interfaces, then the FMU interface.
                try
                {
                    logger.Info("Starting TALDALIX Interface");
                    // Ground links are set up before the flight controller so that losConnection
                    // and backupConnection are already chosen when FMU bytes start reaching
                    // sendUDPtoGCS. A failure here returns -1 and the finally block still runs
                    // cleanup.
                    StartTALDALIXInterfaces();
                }
                catch (Exception e)
                {
                    logger.Error("Unhandled {0} initializing TALDALIX interface. {1}",
                        e.GetType(), e.Message);
                    return -1;
                }

                try
                {
                    logger.Info("Starting FMU Interface");
                    // Opening the serial port can throw, for example on an unknown device or a
                    // missing baud rate; that aborts Start with -1.
                    Start_FMU_Interface();
                }
                catch (Exception e)
                {
                    logger.Error("Unhandled {0} initializing FMU interface. {1}",
                        e.GetType(), e.Message);
                    return -1;
                }

                try
                {
                    logger.Info("Starting Workflow Manager Interface");
                    // Only the singleton's creation matters here; a failure is logged and Start
                    // continues without workflows.
                    WorkflowManager w = WorkflowManager.GetInstance();
                }
                catch (Exception e)
                {
                    logger.Error("Unhandled {0} initializing Workflow interface. {1}",
                        e.GetType(), e.Message);
                }

                try
                {
                    logger.Info("Starting Sensors");
                    // Like the workflow manager, a sensor startup failure is logged but does not
                    // stop the relay.
                    SensorManager s = SensorManager.GetInstance();
                }
                catch (Exception e)
                {
                    logger.Error("Unhandled {0} initializing Sensor interface. {1}",
                        e.GetType(), e.Message);
                }
                
                Console.WriteLine("Listening for other keyboard commands: A=all, L=los only, C=cell only, ESC to quit.");
                // Polls once per second, so a signal or keystroke takes effect within about a
                // second.
                while (true)
                {
                    // Returning here runs the finally block, so services shut down on every exit
                    // path from the loop.
                    if (tcs.Task.IsCompleted || ct.IsCancellationRequested)
                    {
                        logger.Info("Detected Task Complete Flag, returning zero");
                        return 0;
                    }

                    // Check for keyboard entry to change mavlink stream output
                    if (!Console.IsInputRedirected && Console.KeyAvailable)
                    {
                        // ReadKey(false) echoes the pressed key to the console.
                        switch (Console.ReadKey(false).Key)
                        {
                            case ConsoleKey.Escape:
                                // Escape only cancels the token; the loop sees it on its next pass
                                // and returns 0.
                                cancellationSource.Cancel();
                                Environment.ExitCode = 0;
                                break;
                            case ConsoleKey.A:
                                logger.Warn("Setting stream to all");
                                currentStreaming = streamStatus.ALL;
                                break;
                            case ConsoleKey.L:
                                logger.Warn("Setting stream to LOS");
                                currentStreaming = streamStatus.LOS_ONLY;
                                break;
                            case ConsoleKey.C:
                                logger.Warn("Setting stream to CELL");
                                currentStreaming = streamStatus.CELL_ONLY;
                                break;
                            default:
                                break;
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled {0} in Start(). {1}.", e.GetType(), Utils.Detail(e));
                // The exception is rethrown after logging; the finally block below still runs
                // before it reaches Main.
                throw;
            }
            finally
            {
                // Runs on the normal return, on the -1 returns and on the rethrow alike.
                CleanupAndExit();
            }
        }
        
        /// <summary>
        /// Shuts down the singleton services in turn, each wrapped in its own IgnoreErrors call so
        /// that one failing shutdown does not skip the rest. It does not end the process, and it
        /// can run twice in one process (Start's finally, then ProcessExit after a Ctrl+C), so
        /// every Shutdown it calls has to tolerate a repeat.
        /// </summary>
        public static void CleanupAndExit()
        {
            OperatingSystem.IgnoreErrors(() => TelemetryDb.Shutdown());
            OperatingSystem.IgnoreErrors(() => WorkflowManager.Shutdown());
            OperatingSystem.IgnoreErrors(() => SensorManager.Shutdown());
            // With no host created, appHost?.StopAsync() evaluates to null and nothing is stopped.
            OperatingSystem.IgnoreErrors(() => appHost?.StopAsync());
            OperatingSystem.IgnoreErrors(() => Taldalix.Shutdown());
            OperatingSystem.IgnoreErrors(() => taldalixCommMgr.Shutdown());
            OperatingSystem.IgnoreErrors(() => taldalixAnnotationManager.Shutdown());
        }

        // Various UDP Callbacks
        // From Ground Control Station swith type based routing
        private static void udpPacketFromGCS(IPEndPoint sender, byte[] data)
        {
            // Used by the backup link and by the LOS multicast and broadcast links; the sender is
            // ignored and every link feeds the same network parser.
            HandleNetworkData(sender, data);
        }

        // From Ground Control Station swith type based routing
        private static void udpPacketFromGCSTelemLOS(IPEndPoint sender, byte[] data)
        {
            // Used only by the LOS link in unicast mode; it does the same work as
            // udpPacketFromGCS.
            HandleNetworkData(sender, data);
        }

        /// <summary>
        /// Sends a raw packet to whichever flight-controller transport exists. On a closed serial
        /// port the packet is dropped without a log entry. The WriteAsync task is not awaited, so
        /// the call returns before the bytes are written.
        /// </summary>
        public static void WriteDatatoFMU(byte[] packet)
        {

            if (mySerialPort != null)
            {
                if (!mySerialPort.IsOpen) return;
                mySerialPort.BaseStream.WriteAsync(packet);
            }
            else if (fmu_in_udp != null)
            {
                fmu_in_udp.Send(packet);
            }
        }

        /// <summary>
        /// The FMU link is over UDP here, but its bytes go through the serial parser. FMU traffic
        /// always uses taldalixParserSerial, whatever the transport.
        /// </summary>
        private static void onReceivedFmuUdp(IPEndPoint sender, byte[] data)
        {
            // Parsing happens synchronously, so taldalixSerialMsgHandler runs on the listener's
            // thread before this method returns.
            Logger logger = LogManager.GetCurrentClassLogger();

            // Ignore any bad data caught in the pipeline, log it, continue
            try
            {
                taldalixParserSerial.ParseBytes(data);

                // Process this on a different thread
                Task.Run(() => Taldalix.GetInstance()?.FromFMU(data));
            }
            catch (Exception ex)
            {
                logger.Warn("Ignoring {0} in mavlink_PacketReceived. {1}", ex.GetType(), ex.Message);
            }
        }

        // Bytes are coming into the dsPIC Cellular serial port from the Base Station
        private static void onReceiveFmuSerial(object sender, SerialDataReceivedEventArgs e)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            // Ignore any bad data caught in the pipeline, log it, continue
            try
            {
                // DataReceived can still fire while the port is closing, so a closed port is
                // logged and the event is ignored.
                if (!mySerialPort.IsOpen)
                {
                    logger.Error("serialPort_DataReceived: Serial Port is not Open!");
                    return;
                }

                // Only the bytes buffered when the event fires are read; later bytes wait for the
                // next DataReceived event. A new array is allocated each time, so the task started
                // below never shares a buffer with the next read.
                int numBytes = mySerialPort.BytesToRead;
                byte[] myBytes = new byte[numBytes];
                mySerialPort.Read(myBytes, 0, numBytes);

                // Process this on the calling thread
                HandleSerialData(myBytes);

                // Process this on a different thread
                Task.Run(() => Taldalix.GetInstance()?.FromFMU(myBytes));
            }
            catch (Exception ex)
            {
                logger.Warn("Ignoring {0} in serialPort_DataReceived. {1}", ex.GetType(), ex.Message);
            }
        }



        /// <summary>
        /// Sends one buffer to the links allowed by the current streaming mode, using the object
        /// that matches each link's kind. For example, in LOS_ONLY mode with losConnection MCAST,
        /// only los_udp_mcast sends. A link left at NONE, or one whose connection object was never
        /// built, is skipped through the null-conditional calls.
        /// </summary>
        public static void sendUDPtoGCS(byte[] buffer)
        {
            switch (currentStreaming)
            {
                // In ALL mode both links receive the same bytes, one after the other.
                case streamStatus.ALL:
                    if (losConnection == connectionType.UNICAST || losConnection == connectionType.BCAST)
                        los_udp?.Send(buffer);
                    else if (losConnection == connectionType.MCAST)
                        los_udp_mcast?.SendMulticast(buffer);

                    if (backupConnection == connectionType.UNICAST || backupConnection == connectionType.BCAST)
                        backup_udp?.Send(buffer);
                    else if (backupConnection == connectionType.MCAST)
                        backup_udp_mcast?.SendMulticast(buffer);
                    break;
                case streamStatus.LOS_ONLY:
                    if (losConnection == connectionType.UNICAST || losConnection == connectionType.BCAST)
                        los_udp?.Send(buffer);
                    else if (losConnection == connectionType.MCAST)
                        los_udp_mcast?.SendMulticast(buffer);
                    break;
                case streamStatus.CELL_ONLY:
                    if (backupConnection == connectionType.UNICAST || backupConnection == connectionType.BCAST)
                        backup_udp?.Send(buffer);
                    else if (backupConnection == connectionType.MCAST)
                        backup_udp_mcast?.SendMulticast(buffer);
                    break;
            }
        }

        /// <summary>
        /// All ground links share one parser, so their byte streams are parsed on the same object
        /// whichever link they came from.
        /// </summary>
        private static void HandleNetworkData(IPEndPoint sender, byte[] buffer)
        {
            taldalixParserNetwork.ParseBytes(buffer);
        }

        private static void HandleSerialData(byte[] buffer)
        {
            taldalixParserSerial.ParseBytes(buffer);
        }

        /// <summary>
        /// Handles each message parsed from the ground links. It logs mission traffic, copies two
        /// camera commands to the gimbal, and writes every message to the flight controller. Only
        /// then does it check whether the message is a SET_MODE or COMMAND_LONG for this vehicle.
        /// The returns further down therefore stop local handling only, never the forwarding. A
        /// closed serial port, however, returns before any local handling.
        /// </summary>
        private static void taldalixNetworkMsgHandler(object sender, TaldalixMessage msg)
        {
            // Mission protocol messages from the ground are only logged with a timestamp, to trace
            // mission upload exchanges.
            if (msg.payload is mavlink_mission_request_list_t || msg.payload is mavlink_mission_request_int_t || msg.payload is mavlink_mission_ack_t)
            {
                Logging.WriteDebug(DateTime.UtcNow.ToString("HH:mm:ss:ff") + "---> Mission Debug from GCS: " + msg.message_name);
            }

            // The gimbal is looked up again for every message, so a sensor registered later is
            // picked up without restarting.
            GimbalSensor camera = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal) as GimbalSensor;
            if ((camera != null) && (msg.message_name == "COMMAND_LONG"))
            {
                // Only DO_DIGICAM_CONTROL and DO_SET_ROI_LOCATION among COMMAND_LONG messages are
                // copied to the gimbal; every other command goes only to the flight controller.
                if (msg.payload is mavlink_command_long_t)
                {
                    var command = msg.payload as mavlink_command_long_t;
                    // Sending set_roi to the gimbal is dangerous, it can push the gimbal to unsafe positions
                    if ((command.command == MAV_CMD.DO_DIGICAM_CONTROL) || (command.command == MAV_CMD.DO_SET_ROI_LOCATION))
                    {
                        camera.sendUDP(msg.toBytes());
                    }
                }
            }

            // This return skips the SET_MODE and video request handling below as well as the
            // forwarding.
            if (mySerialPort != null)
            {
                if (!mySerialPort.IsOpen) return;
                mySerialPort.BaseStream.WriteAsync(msg.toBytes());
            }
            else if (fmu_in_udp != null)
            {
                fmu_in_udp.Send(msg.toBytes());
            }

            // Process the message from the TaldaLix, which is coming into the board from the RADIO
            // if its for us, else pass it over to serial.
             byte vehicleSysid = Convert.ToByte(taldalixConfig.GetInstance().GetConfigInteger("FMU_SYSID", 1));
            // The vehicle ID comes from FMU_SYSID with a default of 1; a value outside 0 to 255
            // makes Convert.ToByte throw out of the handler. A SET_MODE aimed at another system
            // ends handling here, after it has already been forwarded.
            if (msg.payload is mavlink_set_mode_t setmode)
            {
                if (setmode.target_system != vehicleSysid)
                {
                    return;
                }
                Logging.WriteDebug(DateTime.UtcNow.ToString("HH:mm:ss:ff") + " Got MAVLink from GCS: " + msg.message_name);
            }

            // Process the packet from the GCS, which is coming into the board from Radio
            // This packet is destined for the MiriRel since the target is 15/191
            if (msg.payload is mavlink_command_long_t cmdMsg)
            {
                // Only COMMAND_LONG messages addressed to component 191 get local handling; the
                // target system is not checked here.
                if (cmdMsg.target_component != 191)
                {
                    return;
                }

                // A REQUEST_MESSAGE with param1 equal to the VIDEO_STREAM_INFORMATION ID is read
                // as a request to switch video port, and param3 carries the new port. For example,
                // param1 269 with param3 5600.0 gives newPort 5600.
                if (cmdMsg.param1 == (uint)MAVLINK_MSG_ID.VIDEO_STREAM_INFORMATION && // Request message ID
                    cmdMsg.command == MAV_CMD.REQUEST_MESSAGE)
                {
                    int reqId = (int)cmdMsg.param2;
                    int newPort = (int)cmdMsg.param3;

                    Utils.WriteLog("Got updated video port of " + newPort.ToString(), true);

                    // Ack the incoming request
                    byte[] ack = new TaldalixMessage().GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.COMMAND_ACK,
                        new mavlink_command_ack_t
                        {
                            command = MAV_CMD.REQUEST_MESSAGE,
                            result = MAV_RESULT.ACCEPTED
                        },
                        vehicleSysid);
                    // The ACK carries the vehicle's system ID and goes out through sendUDPtoGCS,
                    // so the current streaming mode decides which links get it. It is sent before
                    // the stream information.
                    Utils.WriteLog("Sending ack", false);
                    sendUDPtoGCS(ack);

                    // Now send out a videostream_info packet with the new RTSP port
                    sendVideoInfoMsg(newPort);
                }
            }
        }

        /// <summary>
        /// Builds a VIDEO_STREAM_INFORMATION reply for the requested port. A port equal to LOS_PORT
        /// takes the LOS host, port, frame rate, size and bitrate. A port equal to BACKUP_PORT
        /// takes the MAVPN host, port and bitrate with the LOS frame rate and size. Any other port
        /// keeps the defaults below and an empty URI.
        /// </summary>
        private static void sendVideoInfoMsg(int newPort)
        {
            IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;

            // Now send out a videostream_info packet with the new RTSP port
            try
            {
                // Send Video Stream update to the GCS
                string vidUri = "";
                // Defaults used when the port matches neither configured port: 15 fps, 1280 by
                // 720, bitrate 2000.
                double framerate = 15.0;
                ushort hResolution = 1280;
                ushort vResolution = 720;
                uint bitrate = 2000;
                if (newPort == Convert.ToInt32(config["LOS_PORT"]))
                {
                    vidUri = "udp://" + config["LOS_HOST"] + ":" + config["LOS_PORT"];
                    // A missing or non-numeric config value throws here; the catch below logs it
                    // and no reply is sent.
                    framerate = Convert.ToDouble(config["LOS_FPS"]);
                    hResolution = Convert.ToUInt16(config["LOS_WIDTH"]);
                    vResolution = Convert.ToUInt16(config["LOS_HEIGHT"]);
                    bitrate = Convert.ToUInt32(config["LOS_BITRATE"]);
                }
                else if (newPort == Convert.ToInt32(config["BACKUP_PORT"]))
                {
                    vidUri = "udp://" + config["MAVPN_HOST"] + ":" + config["MAVPN_PORT"];
                    framerate = Convert.ToDouble(config["LOS_FPS"]);
                    hResolution = Convert.ToUInt16(config["LOS_WIDTH"]);
                    vResolution = Convert.ToUInt16(config["LOS_HEIGHT"]);
                    bitrate = Convert.ToUInt32(config["MAVPN_BITRATE"]);
                }

                byte[] vidinfo = new TaldalixMessage().GenerateMAVLinkPacket(
                    MAVLink.MAVLINK_MSG_ID.VIDEO_STREAM_INFORMATION,
                    new mavlink_video_stream_information_t()
                    {
                        framerate = (float)framerate, // in Hz
                        bitrate = bitrate, // in bits pers second
                        flags = VIDEO_STREAM_STATUS_FLAGS.RUNNING,
                        resolution_h = hResolution, // width in pixels
                        resolution_v = vResolution, // height in pixels
                        rotation = 0, // in degrees
                        hfov = 160, // in degrees
                        stream_id = 1, // starting at 1
                        count = 1, // Number of streams,
                        type = MAVLink.VIDEO_STREAM_TYPE.MPEG_TS_H264, // Type of stream
                        name = ASCIIEncoding.ASCII.GetBytes("Video 1"),
                        uri = ASCIIEncoding.ASCII.GetBytes(vidUri)
                    },
                    Convert.ToByte(config["FMU_SYSID"]));
                // The URI is logged before sending, so an empty URI in the log shows that neither
                // port matched.
                Utils.WriteLog("Sending out video URI " + vidUri, true);

                // Like the ACK, the reply goes only to the links the current streaming mode
                // allows.
                sendUDPtoGCS(vidinfo);
            }
            catch (Exception e)
            {
                // Conversion or packing errors are only logged; the request has already been
                // acknowledged by this point.
                Utils.WriteLog("Error generating mavlink response " + e.Message, true);
            }
        }

        // With the message, pack on the system ID we received if above and pass it out to the FC
        // but since we want to strip out the target value, we ignore any passed in value and
        // only send what the config says we're supposed to have
        private static void taldalixSerialMsgHandler(object sender, object msg)
        {
            // Must handle mission trafic differntly, so frstymy all these down
            if ((msg as TaldalixMessage).payload is mavlink_mission_count_t ||
                (msg as TaldalixMessage).payload is mavlink_mission_item_int_t)
            {
                // Mission messages from the flight controller are logged with a timestamp,
                // matching the ground-side log in taldalixNetworkMsgHandler.
                Logging.WriteDebug(DateTime.UtcNow.ToString("HH:mm:ss:ff") + "<--- Mission Debug from FMU: " + (msg as TaldalixMessage).message_name);
            }

            // Every parsed flight-controller message goes to the ground links first, before any
            // gimbal or position handling.
            sendUDPtoGCS((msg as TaldalixMessage).toBytes());

            GimbalSensor camera = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal) as GimbalSensor;
            TaldalixMessage taldalix_msg = msg as TaldalixMessage;

            if ((camera != null) && (taldalix_msg != null))
            {
                // Only messages whose byte-truncated ID is in gimbalPassThruMessages reach the
                // gimbal, and only when a gimbal sensor is registered.
                if (gimbalPassThruMessages.Contains((byte)taldalix_msg.message_id))
                {
                    camera.sendUDP(taldalix_msg.toBytes());
                }
            }

            // This is for ATAK
            if ((msg as TaldalixMessage).payload is mavlink_global_position_int_t)
            {
                var globalPos = (msg as TaldalixMessage).payload as mavlink_global_position_int_t;

                // A latitude of exactly 0 is treated as no fix and produces no report.
                if (globalPos.lat != 0 &&
                    atakSerialNumber != null)
                {
                    // GLOBAL_POSITION_INT stores degrees times 1E7 and altitude in millimetres.
                    // For example, lat 473977420 becomes 47.397742 and alt 584000 becomes 584.
                    Latitude = (globalPos.lat * 1E-7).ToString();
                    Longitude = (globalPos.lon * 1E-7).ToString();
                    Altitude = (globalPos.alt * 0.001).ToString();

                    // A report is sent only when the endpoint was created by Start_ATAK_Interface.
                    atakCOT?.generateCoT(Latitude, Longitude, Altitude, atakSerialNumber);
                }
            }
        }

        /// <summary>
        /// Prints each adapter whose status is Up, with its type, unicast addresses and IP
        /// versions. Adapters that are down are skipped entirely.
        /// </summary>
        public static void ShowInterfaceSummary()
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    Console.WriteLine("Name: {0}", adapter.Name);
                    Console.WriteLine(adapter.Description);
                    // The underline is exactly as long as the description printed above it.
                    Console.WriteLine(String.Empty.PadLeft(adapter.Description.Length, '='));
                    Console.WriteLine("  Interface type .......................... : {0}", adapter.NetworkInterfaceType);
                    Console.Write("  Unicast Addresses ......................  : ");
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation info in properties.UnicastAddresses)
                    {
                        Console.Write("{0} ", info.Address);
                    }
                    Console.WriteLine();
                    Console.WriteLine("  Operational status ...................... : {0}", adapter.OperationalStatus);
                    // Becomes "IPv4", "IPv6", "IPv4 IPv6" or an empty string, depending on which
                    // protocols the adapter supports.
                    string versions = "";

                    // Create a display string for the supported IP versions.
                    if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        versions = "IPv4";
                    }
                    if (adapter.Supports(NetworkInterfaceComponent.IPv6))
                    {
                        if (versions.Length > 0)
                        {
                            versions += " ";
                        }
                        versions += "IPv6";
                    }
                    Console.WriteLine("  IP version .............................. : {0}", versions);
                    Console.WriteLine();
                }
            }
            Console.WriteLine();
        }

        // Send a message to the TaldaLix server with the boot counter and serial number
        // to reset it back to zero for the seq_number field in the platformStatus messages.
        public static void ResetSequenceCounter(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig)
        {
            // Sends one reset request per serial number: the platform's own, then each sensor's. A
            // failure for one serial number is logged and the loop moves on to the next.
            Logger logger = LogManager.GetCurrentClassLogger();
            var serial_numbers = new List<string>();
            try
            {
                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);
                taldalixConfig cfg = taldalixConfig.GetInstance();

                // An absent TALDALIX_SERIAL_NUMBER adds null to the list, which is then sent as a
                // null SerialNumber.
                serial_numbers.Add(cfg.appConfig["TALDALIX_SERIAL_NUMBER"]);
                serial_numbers.AddRange(SensorManager.GetSensorSerialNumbers());

                using (HttpClient client = new HttpClient())
                {
                    // SERVER_ADDRESS overrides the built-in default, and requests are made
                    // relative to this base.
                    client.BaseAddress = new Uri(cfg.GetConfigString("SERVER_ADDRESS", "https://telemetry-server.example"));
                    // The bearer token comes from DEVICE_TOKEN and is attached to every request on
                    // this client.
                    client.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", cfg.GetConfigString("DEVICE_TOKEN")));
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // A request slower than five seconds throws; because .Result wraps the
                    // failure, it lands in the outer per-serial catch.
                    client.Timeout = new TimeSpan(0, 0, 5); // 5 seconds, was 2 minutes during debugging

                    foreach (var serial_number in serial_numbers)
                    {
                        try
                        {
                            logger.Info("Asking TaldaLix to reset serial number {0}", serial_number);
                            // Create JSON message specifying the unique ID of this platform
                            Dictionary<string, string> req = new Dictionary<string, string> { { "SerialNumber", serial_number } };
                            // Convert Dictionary to JSON
                            string content = JsonConvert.SerializeObject(req, Formatting.Indented);

                            var reqMsg = new HttpRequestMessage(HttpMethod.Post, "/api/ResetSequenceNumber");
                            reqMsg.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");

                            // .Result blocks this thread until the whole response body is read, so
                            // requests go out one after another.
                            using (var response = client.SendAsync(reqMsg, HttpCompletionOption.ResponseContentRead).Result)
                            {
                                try
                                {
                                    // A non-success status throws into the inner catch, so the
                                    // boot counter stays unchanged for that serial number.
                                    response.EnsureSuccessStatusCode();
                                    using (HttpContent c = response.Content)
                                    {
                                        var res = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                            c.ReadAsStringAsync().Result);

                                        // A reply without a Status key throws KeyNotFoundException
                                        // into the inner catch. Any serial number answered with OK
                                        // resets the single local BootCounter to 0, including a
                                        // sensor's serial number.
                                        if (res["Status"].Equals("OK"))
                                            taldalixConfig.GetInstance().UpdateConfig("BootCounter", (long)0);
                                        else
                                            logger.Warn("ResetSequenceCounter failed. Status returns {0}", res["Status"]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("Ignoring {0} in ResetSequenceNumber(1). Serial Number:{1}. {2}",
                                        ex.GetType(), serial_number, ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Ignoring {0} in ResetSequenceNumber(2). Serial Number:{1}. {2}",
                                        ex.GetType(), serial_number, ex.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Fatal Unhandled {0} in ResetSequenceCounter. {1}",
                    e.GetType(), e.Message);
            }
        }

        /// <summary>
        /// Reads TELEM_BACKUP as interface,address:port and opens the backup link. An interface
        /// that is unknown or not Up ends setup with a log entry. Every error is logged here and
        /// never reaches Start.
        /// </summary>
        internal static void Start_TELEM_BACKUP_Interface()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;


            // Start the Satellite or UDP forwarding interface (or both)
            if (config["TELEM_BACKUP"] != null)
            {
                try
                {
                    // The format of the config switch should be <iface name>,<IP>:<port>", i.e. eth0,192.168.1.208:14551
                    var network = config["TELEM_BACKUP"].Split(",");
                    // A value without a comma throws IndexOutOfRangeException into the outer
                    // catch. IPEndPoint.Parse leaves the port at 0 when none is given.
                    IPEndPoint network_endpoint = IPEndPoint.Parse(network[1]);
                    IPAddress deviceAddress = network_endpoint.Address;
                    var devicePort = network_endpoint.Port;

                    NetworkInterface iface;
                    try
                    {
                        // Unlike TELEM_LOS, the backup link requires a named interface: an empty
                        // name matches no adapter, and First throws InvalidOperationException into
                        // the catch below.
                        iface = NetworkInterface.GetAllNetworkInterfaces().
                            First(x => x.Name.Equals(network[0]));

                        if (iface.OperationalStatus != OperationalStatus.Up)
                        {
                            logger.Error("TELEM_BACKUP Interface not operational: " + network[0]);
                            return;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        logger.Error("Invalid Interface name in TELEM_BACKUP: " + network[0]);
                        return;
                    }

                    logger.Debug("Setting up the BACKUP connection, " + deviceAddress.ToString() + ":" + devicePort.ToString());
                    if (Utils.IsMulticastAddress(deviceAddress.ToString()))
                    {
                        logger.Info("Setting up the BACKUP connection, MULTICAST, " + deviceAddress.ToString() + ":" + devicePort.ToString());
                        // The kind is recorded before the connection is built; if construction
                        // fails, the kind stays MCAST with a null object, and sendUDPtoGCS's
                        // null-conditional call skips it.
                        backupConnection = connectionType.MCAST;
                        try
                        {
                            // Create UDP server for this new datalink
                            backup_udp_mcast = new UDPMulticastConnection(deviceAddress, devicePort, iface.Name);
                            // Start passing along the read bytes to the Base Station
                            backup_udp_mcast.PacketReceived += udpPacketFromGCS;
                        }
                        catch(Exception e)
                        {
                            logger.Info("Error starting multicast UDP connection, " + e.Message);
                        }
                    }
                    else
                    {
                        if (Utils.IsBroadcastAddress(deviceAddress.ToString()))
                        {
                            Utils.WriteLog("Setting up the BACKUP connection, BROADCAST, " + deviceAddress.ToString() + ":" + devicePort.ToString(), true);
                            // Broadcast and unicast both use UDP_Connection bound to the named
                            // interface; they differ only in the recorded kind and the log text.
                            backupConnection = connectionType.BCAST;
                            // Create UDP server for this new datalink
                            backup_udp = new UDP_Connection(deviceAddress, devicePort, iface.Name);
                            // Start passing along the read bytes to the Base Station
                            backup_udp.PacketReceived += udpPacketFromGCS;
                        }
                        else
                        {
                            Utils.WriteLog("Setting up the BACKUP connection, UNICAST, " + deviceAddress.ToString() + ":" + devicePort.ToString(), true);
                            backupConnection = connectionType.UNICAST;
                            // Create UDP server for this new datalink
                            backup_udp = new UDP_Connection(deviceAddress, devicePort, iface.Name);
                            // Start passing along the read bytes to the Base Station
                            backup_udp.PacketReceived += udpPacketFromGCS;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors and constructor failures in the broadcast and unicast paths end
                    // up here, leaving backupConnection at its last value.
                    logger.Error("Fatal Unhandled {0} in main processing TELEM_BACKUP. {1}",
                        ex.GetType(), ex.Message);
                }
            }
            else
            {
                Utils.WriteLog("No BACKUP connection specified", true);
            }
        }

        /// <summary>
        /// Opens the LOS link from TELEM_LOS in the same interface,address:port form as the backup
        /// link. Here the interface part may be empty, but only for unicast: multicast and
        /// broadcast return without a link when no interface was given.
        /// </summary>
        internal static void Start_TELEM_Interface()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;


            // Start the Satellite or UDP forwarding interface (or both)
            if (config["TELEM_LOS"] != null)
            {
                try
                {
                    // The format of the config switch should be <iface name>,<IP>:<port>", i.e. eth0,192.168.1.208:14551
                    var network = config["TELEM_LOS"].Split(",");
                    IPEndPoint network_endpoint = IPEndPoint.Parse(network[1]);
                    IPAddress deviceAddress = network_endpoint.Address;
                    var devicePort = network_endpoint.Port;

                    NetworkInterface? iface = null;
                    if (network[0].Length > 0)
                    {
                        try
                        {
                            iface = NetworkInterface.GetAllNetworkInterfaces().
                                First(x => x.Name.Equals(network[0]));

                            if (iface.OperationalStatus != OperationalStatus.Up)
                            {
                                logger.Error("TELEM_LOS Interface not operational: " + network[0]);
                                return;
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            logger.Error("Exiting miriRel, Invalid Interface name in TELEM_LOS: " + network[0]);
                            return;
                        }
                    }

                    logger.Debug("Setting up the LOS connection, " + deviceAddress.ToString() + ":" + devicePort.ToString());
                    if (Utils.IsMulticastAddress(deviceAddress.ToString()))
                    {
                        // Multicast needs an interface name for the connection, so a missing
                        // interface stops setup before losConnection changes.
                        if (iface == null)
                        {
                            logger.Error("Valid TELEM_LOS Interface required for MULTICAST");
                            return;
                        }
                        logger.Info("Setting up the LOS connection, MULTICAST, " + deviceAddress.ToString() + ":" + devicePort.ToString());
                        // As with the backup link, a failed multicast constructor leaves MCAST set
                        // with a null connection, which sendUDPtoGCS then skips.
                        losConnection = connectionType.MCAST; 
                        try
                        {
                            // Create UDP server for this new datalink
                            los_udp_mcast = new UDPMulticastConnection(deviceAddress, devicePort, iface.Name);
                            // Start passing along the read bytes to the Base Station
                            los_udp_mcast.PacketReceived += udpPacketFromGCS;
                        }
                        catch (Exception e)
                        {
                            logger.Info("Error starting multicast UDP connection, " + e.Message);
                        }
                    }
                    else
                    {
                        if (Utils.IsBroadcastAddress(deviceAddress.ToString()))
                        {

                            // Broadcast needs a named interface, just as multicast does.
                            if (iface == null)
                            {
                                logger.Error("Valid TELEM_LOS Interface required for BROADCAST");
                                return;
                            }

                            Utils.WriteLog("Setting up the LOS connection, BROADCAST, " + deviceAddress.ToString() + ":" + devicePort.ToString(), true);

                            losConnection = connectionType.BCAST;
                            // Create UDP server for this new datalink
                            los_udp = new UDP_Connection(deviceAddress, devicePort, iface.Name);
                            // Start passing along the read bytes to the Base Station
                            los_udp.PacketReceived += udpPacketFromGCS;
                        }
                        else
                        {
                            Utils.WriteLog("Setting up the TELEM_LOS connection, UNICAST, " + deviceAddress.ToString() + ":" + devicePort.ToString(), true);

                            // Unicast is the only LOS mode that works without an interface; it
                            // passes an empty name and uses udpPacketFromGCSTelemLOS as its
                            // receive callback.
                            losConnection = connectionType.UNICAST;
                            // Create UDP server for this new datalink
                            los_udp = new UDP_Connection(deviceAddress, devicePort, (iface == null ? "" : iface.Name));
                            // Start passing along the read bytes to the Base Station
                            los_udp.PacketReceived += udpPacketFromGCSTelemLOS;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Fatal Unhandled {0} in main processing TELEM_LOS. {1}",
                        ex.GetType(), ex.Message);
                }
            }
            else
            {
                Utils.WriteLog("No LOS connection specified", true);
            }
        }

        internal static void Start_ATAK_Interface()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;

            // Create the ATAK endpoint
            if (config["ATAK_HOST"] != null && IPAddress.TryParse(config["ATAK_HOST"], out IPAddress? atakAddress) && !atakAddress.Equals(IPAddress.Any)
                && int.TryParse(config["ATAK_PORT"], out int atakPort))
            {
                // A port outside 0 to 65535 makes the IPEndPoint constructor throw; the exception
                // propagates to Start, which then returns -1.
                atakCOT = new ATAKCoT(new IPEndPoint(
                    atakAddress,
                    atakPort));
            }
        }

        /// <summary>
        /// FMU_SERIAL holds either a UDP port number or a serial device name. For example, "14550"
        /// creates a UDP listener on port 14550, while "/dev/ttyS1" opens that device at
        /// FMU_BAUDRATE. The Taldalix singleton is created with the matching interface type.
        /// </summary>
        internal static void Start_FMU_Interface()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            IConfigurationRoot config = taldalixConfig.GetInstance().appConfig;
            Taldalix taldalix = null;

            // Only the parse's success is used; the value is converted again on the next lines.
            if (int.TryParse(config["FMU_SERIAL"], out _))
            {
                logger.Info("Opening port for FMU data at " + Convert.ToInt32(config["FMU_SERIAL"]).ToString());
                fmu_in_udp = new UDPListener(Convert.ToInt32(config["FMU_SERIAL"]));
                fmu_in_udp.PacketReceived += onReceivedFmuUdp;

                taldalix = Taldalix.GetInstance(Interface_types.UDP);
            }
            else
            {
                // int.Parse throws when FMU_BAUDRATE is missing or not a number, which makes Start
                // return -1.
                mySerialPort = new SerialPort(config["FMU_SERIAL"], int.Parse(config["FMU_BAUDRATE"]));
                // The handler is attached before Open, so no bytes arrive without a subscriber.
                mySerialPort.DataReceived += onReceiveFmuSerial;

                taldalix = Taldalix.GetInstance(Interface_types.UART);

                logger.Info("Opening the serial port at {0}:{1}", mySerialPort.PortName, mySerialPort.BaudRate);
                mySerialPort.Open();
            }

            // MySysID is read through the null-conditional operator and logs empty if no Taldalix
            // instance was returned.
            logger.Info("Listening for messages from Vehicle sysid {0} FMU Sysid: {1}", taldalix?.MySysID, config["FMU_SYSID"]);
        }

        /// <summary>
        /// Starts the LOS link, then the backup link, then the atakCOT endpoint, each only when its
        /// key is present. The two TELEM start methods catch their own errors, so only the atakCOT
        /// setup can throw back to Start.
        /// </summary>
        internal static void StartTALDALIXInterfaces()
        {
            taldalixConfig config = taldalixConfig.GetInstance();

            // Start the Satellite or UDP forwarding interface (or both)
            if (config.Contains("TELEM_LOS"))
            {
                Program.Start_TELEM_Interface();
            }

            // Start the Satellite or UDP forwarding interface (or both)
            if (config.Contains("TELEM_BACKUP"))
            {
                Program.Start_TELEM_BACKUP_Interface();
            }

            // Start the ATAK endpoint
            if (config.Contains("ATAK_HOST"))
            {
                Program.Start_ATAK_Interface();
            }
        }

        /// <summary>
        /// Does not load the configuration files. It polls the modem status every ten seconds
        /// without end, and only an exception ends the loop, returning -1.
        /// </summary>
        public static int TestMMCLI(int cmd = 0)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            try
            {
                logger.Trace("Testing MMCLI Interface");
                taldalixConfig config = taldalixConfig.GetInstance();

                ModemManagerStatus msm = ModemManagerStatus.GetInstance();
                while (true)
                {
                    msm.Update();
                    System.Threading.Thread.Sleep(10000);
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled {0} in TestMMCLI. {1}", e.GetType(),
                    Utils.Detail(e));
                return (-1);
            }

        }

        /// <summary>
        /// Loads miriRel.conf, taldalix.conf and video.conf from the working directory, ignoring
        /// the command options. Then it polls the gimbal every ten seconds until an exception
        /// occurs.
        /// </summary>
        public static int Test_GIMBAL(int cmd = 0)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            // This call sits outside the try, so a missing file ends the process with exit code 1
            // and the finally block below never runs.
            LoadConfiguration(new FileInfo("miriRel.conf"), new FileInfo("taldalix.conf"), new FileInfo("video.conf"));
            
            try
            {

                logger.Trace("Testing Camera Gimbal Interface");
                taldalixConfig config = taldalixConfig.GetInstance();

                // These singletons are created for their side effects; the gimbal sensor is
                // obtained through SensorManager.
                Taldalix mav = Taldalix.GetInstance(Interface_types.UDP);
                WorkflowManager wf = WorkflowManager.GetInstance();
                SensorManager sm = SensorManager.GetInstance();

                // Try and see some data come out...
                while (true)
                {
                    // The sensor is fetched again on every pass, so a gimbal that registers late
                    // is still polled.
                    var camera = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal) as GimbalSensor;
                    if (camera != null)
                        camera.get_sensor_message();
                    System.Threading.Thread.Sleep(10000);
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled {0} in Test_GIMBAL. {1}", e.GetType(),
                    Utils.Detail(e));
                return (-1);
            }
            finally
            {
                // Sensor shutdown runs when an exception breaks the loop; the null-conditional
                // guards against a missing manager instance.
                SensorManager.GetInstance()?.ShutdownSensors();
            }
        }

        /// <summary>
        /// Loads configuration, starts the workflow manager and lets it run for a fixed 60 seconds.
        /// It then waits for two lines on standard input before returning and shutting services
        /// down.
        /// </summary>
        public static int ProcessWorkflows(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            try
            {
                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);

                logger.Info("Starting Workflow Manager");
                if (taldalixConfig.GetInstance().GetConfigBool("WAIT_FOR_DEBUGGER", false))
                {
                    logger.Error("Waiting for User to Attach Debugger, or Return to continue.");
                    Console.ReadLine();
                }

                Taldalix mav = Taldalix.GetInstance(Interface_types.UDP);
                WorkflowManager wf = WorkflowManager.GetInstance();

                // The minute-long sleep always runs, even when nothing is queued.
                Thread.Sleep(1000 * 60);

                Console.WriteLine("Press Return TWICE to exit WORKFLOW processing loop");
                // At end of input ReadLine returns null immediately, so without an interactive
                // console the command ends right after the 60-second wait.
                Console.ReadLine();
                Console.ReadLine();

                return 0;
            }
            catch (Exception e)
            {
                logger.Error("Fatal Unhandled {0} in ProcessWorkflows. {1}",
                    e.GetType(), Utils.Detail(e));
                return (-1);
            }
            finally
            {
                CleanupAndExit();
            }
        }


        /// <summary>
        /// Does not load the configuration files. It configures the satellite modem from config
        /// keys with built-in defaults, starts it, and then logs identity, signal and
        /// pending-message status every ten seconds without end.
        /// </summary>
        public static int TestSatellite(int cmd = 0)
        {
            Logger logger = LogManager.GetCurrentClassLogger();

            try
            {
                logger.Trace("Testing Satellite Interface");
                taldalixConfig config = taldalixConfig.GetInstance();

                SatelliteManager.HardwareController hardware = new SatelliteManager.HardwareController();
                // When SatelliteUseHardware is false, no GPIO pins are set up, and the hardware
                // object is passed to the modem flagged as unused.
                bool use_hardware = config.GetConfigBool("SatelliteUseHardware", false);

                if (use_hardware == true)
                {
                    // Hardwired pins defined in taldalix.json
                    Dictionary<String, int> hardwareList = new Dictionary<String, int>();
                    // Each pin number falls back to its built-in default when the key is absent.
                    hardwareList.Add("Sleep", (int)config.GetConfigInteger("SatelliteSleepGPIO", 267));
                    hardwareList.Add("Ring", (int)config.GetConfigInteger("SatelliteRingGPIO", 264));
                    hardwareList.Add("NA", (int)config.GetConfigInteger("SatelliteNAGPIO", 244));
                    hardware.SetUpPinHardware(hardwareList);
                }

                SatelliteManager.IridiumModemDriver modem = new SatelliteManager.IridiumModemDriver();

                // Setup Hardware we know
                modem.SetSerialPort(config.GetConfigString("SatellitePort", "/dev/iridium"));
                // Without config the serial settings are 19200 baud, parity N, 8 data bits and one
                // stop bit.
                modem.SetBaudRate((int)config.GetConfigInteger("SatelliteBaud", 19200));
                modem.SetParity(SatelliteManager.BuildHelpers.SetParityHelper(config.GetConfigString("SatelliteParity", "N")));
                modem.SetDataBits((int)config.GetConfigInteger("SatelliteDataBits", 8));
                modem.SetStopBits(SatelliteManager.BuildHelpers.SetStopBitsHelper(config.GetConfigString("SatelliteStopBits", "One")));

                // Setup the Hardware Interface
                modem.SetModemHardware(hardware, use_hardware);
                // Start the thread
                modem.Start();

                while (true)
                {
                    // Identity fields are requested again on every pass and then read back through
                    // the getters.
                    modem.GetDeviceInfo();
                    logger.Info("Satellite GetImei: {0}", modem.GetImei());
                    logger.Info("Satellite GetRevision: {0}", modem.GetRevision());
                    logger.Info("Satellite GetManufacturer: {0}", modem.GetManufacturer());

                    // Update Modem status unless we want to control the frequency, timing explicitly
                    modem.ReadSatelliteStatus();
                    modem.CheckBufferActions();

                    // Test
                    logger.Info("Satellite RSSI: {0}", modem.GetRssi());
                    logger.Info("Satellite Pending Msgs: {0}", modem.GetMtPendingMessages());

                    System.Threading.Thread.Sleep(10000);
                }
            }
            catch (Exception e)
            {
                logger.Error("Unhandled {0} in TestSatellite. {1}", e.GetType(),
                    Utils.Detail(e));
                return (-1);
            }

        }

        // Send a single image to the TaldaLix server
        public static void UploadImage(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig, FileInfo image)
        {
            // Uploads one geotagged image through the ImgUploadWorkflow_Id workflow, with the name
            // CAMTST_ followed by the file name. A missing file or an unreadable geotag ends the
            // command before any workflow starts.
            Logger logger = LogManager.GetCurrentClassLogger();

            try
            {
                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);

                if (taldalixConfig.GetInstance().GetConfigBool("WAIT_FOR_DEBUGGER", false))
                {
                    logger.Error("Waiting for User to Attach Debugger, or Return to continue.");
                    Console.ReadLine();
                }

                if (!image.Exists)
                {
                    logger.Error("Error: Specified image file not found. {0}", image);
                    return;
                }

                Taldalix mav = Taldalix.GetInstance(Interface_types.UDP);
                WorkflowManager wf = WorkflowManager.GetInstance();
                SensorManager sm = SensorManager.GetInstance();

                ReadImageExif reader = new ReadImageExif();
                taldalixImagePosition p;
                if (!reader.ReadGeoTag(image.FullName, out p))
                {
                    logger.Error("Error: Failed to read EXIF / GEO data from specified image.");
                    return;
                }

                ImgUploadObject img = new ImgUploadObject
                {
                    Name = "CAMTST_" + image.Name,
                    Mission = "cam test",
                    Notes = "cam test",
                    AnnotationColor = System.Drawing.Color.Blue,
                    ImageFile = image.FullName,
                    Position = p,
                    GlobalVisibility = false,
                    UsePosition = true,
                    Upload = true,
                    Exit = false
                };
                // The returned task is not awaited; the workflow continues in the background.
                wf.host.StartWorkflow("ImgUploadWorkflow_Id", 1, img);

                // Let this thread go thru the loop one at a time...(we're only dealing with a single item).
                Thread.Yield();

                // The 30-second sleep is the only wait for the upload. The finally block then
                // shuts the workflow manager down, whether or not the upload has finished.
                Thread.Sleep(30 * 1000);

            }
            catch (Exception e)
            {
                logger.Error("Fatal Unhandled {0} in UploadImage. {1}", e.GetType(), e.Message);
            }
            finally
            {
                CleanupAndExit();
            }
        }

        /// <summary>
        /// Queues each *.JPG file in imagedir for the PRIVERIO workflow, pausing two seconds
        /// between files. It then sleeps long enough for the queued workflows to finish before
        /// shutting services down.
        /// </summary>
        public static void UploadImageDirectory(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig,
            string imagedir, string prefix)
        {
            // Step 1: Enumerate and queue up all images for processing
            // Step 1a: For each image found, queue up for PRIVERIO processing
            // Step 2: Some will complete, and move to the next step where they'll be uploaded.
            //         all go thru step 2, and if if can't be uploaded then they raise a flag and abort.
            // Step 3: Return to the calling form with some rough estimation of how things went.

            // At scale, we may need to slow down or limit the amount of stuff in process in Workflow, but lets see how it works.
            var logger = LogManager.GetCurrentClassLogger();
            // Counts the queued images; it also sets the final wait time.
            int processedImages = 0;

            // If true, only process a couple of files (of any type, they're ignored if not JPG)
            bool quickTest = true;
            // With quickTest true, at most three images are queued: the limit falls 3 to 2 to 1 to
            // 0, and the third decrement triggers the break.
            int quick_processed_limit = 3;

            // False always sends images through the PRIVERIO workflow. The direct-upload branch is
            // never taken.
            bool offloadedProcessing = false;


            try
            {
                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);

                if (taldalixConfig.GetInstance().GetConfigBool("WAIT_FOR_DEBUGGER", false))
                {
                    logger.Error("Waiting for User to Attach Debugger, or Return to continue.");
                    Console.ReadLine();
                }

                // A missing directory is reported on the console and ends the command; the finally
                // block still runs cleanup.
                if (!Directory.Exists(imagedir))
                {
                    Console.WriteLine("Error: Specified Image Directory not found.");
                    return;
                }

                Taldalix mav = Taldalix.GetInstance(Interface_types.UDP);
                WorkflowManager wf = WorkflowManager.GetInstance();
                SensorManager sm = SensorManager.GetInstance();

                // On Linux the *.JPG pattern matches case-sensitively, so files ending in .jpg are
                // not picked up.
                foreach (string file in Directory.GetFiles(imagedir, "*.JPG"))
                {
                    FileInfo image = new FileInfo(file);

                    logger.Info("Processing... ImagesProcessed:{0} Filename:{1}", processedImages, file);

                    if (offloadedProcessing)
                    {
                        // Simple, just put in some annotations and upload
                        ImgUploadObject img = new ImgUploadObject
                        {
                            Name = prefix + image.Name,
                            ImageFile = file,
                            GlobalVisibility = false,
                            UsePosition = false,
                            Upload = true,
                            Exit = false
                        };
                        var res = wf.host.StartWorkflow("ImgUploadWorkflow_Id", 1, img);
                        // Reading Result blocks until StartWorkflow's task completes, then logs
                        // what it returned.
                        logger.Debug("Started ImgUploadObject: {0}", res.Result);
                    }
                    else
                    {
                        // Build our object and pass it off to the processing workflow
                        PRIVERIOImage img = new PRIVERIOImage
                        {
                            ImageFile = file,
                            AnnotationPrefix = prefix,
                            Upload = false,
                            Position = null,
                            Exit = false
                        };
                        // The image starts with no position and with Upload false; the PRIVERIO
                        // workflow receives only the file and the annotation prefix.
                        wf.host.StartWorkflow("PRIVERIOWorkflow_Id", 1, img);
                    }

                    // We might want to sleep some amount here...just in case, we don't want to overload the server...
                    // Though config may already take care of it.
                    Thread.Sleep(2000);
                    processedImages++;

                    if (quickTest)
                    {
                        if (--quick_processed_limit < 1)
                        {
                            break;
                        }
                    }
                }
                logger.Info("All Images queued for processing.");

                // We don't want to just return here because as soon as the workflows run out and the .net app terminates
                // they'll get cleaned up and forgotten about.
                int cleanup_seconds = (10 + (processedImages * 20));
                // The wait is 10 seconds plus 20 per image; for example, three images give 10 + 60
                // = 70 seconds.
                Thread.Sleep(cleanup_seconds * 1000);
            }
            catch (Exception e)
            {
                logger.Error("Fatal Unhandled {0} in UploadImageDirectory. {1}", e.GetType(), e.Message);
            }
            finally
            {
                CleanupAndExit();
            }
        }

        // This version of the directory handler is for processed images
        public static void UploadProcessedImageDirectory(FileInfo proxyconfig, FileInfo taldalixconfig, FileInfo videoconfig,
            string imagedir, string prefix)
        {
            // Step 1: Find the labels directory
            // Step 2: Iterate thru each image
            // Step 2a: Open the matching text file's JSON contents
            // Step 2b: Read the exif data from the image
            // Step 2c: Compute the annotation for each detected item

            var logger = LogManager.GetCurrentClassLogger();
            // Counts only images that reached the item loop; skipped files are not counted.
            int processedImages = 0;

            // If true, only process a couple of files (of any type, they're ignored if not JPG)
            int quick_processed_limit = 0;
            // A limit of 0 turns the early stop off; a value such as 2 would stop after two
            // processed images.
            bool quickTest = (quick_processed_limit > 0);

            int quickAbortLimit = 0;
            // A value such as 5 would skip the first five JPG files; with 0 no files are skipped.
            bool useQuickAbortLimit = quickAbortLimit == 0 ? false : true;

            try
            {
                // The workflow manager and EXIF reader are created before the configuration is
                // loaded.
                WorkflowManager wf = WorkflowManager.GetInstance();
                ReadImageExif exifreader = new ReadImageExif();

                LoadConfiguration(proxyconfig, taldalixconfig, videoconfig);

                if (!Directory.Exists(imagedir))
                {
                    Console.WriteLine("Error: Specified Image Directory not found.");
                    return;
                }

                // Find the labels directory in the current path
                string labelsDir = imagedir + Path.DirectorySeparatorChar.ToString() + "labels";
                // Results are expected in a labels subfolder of imagedir.
                if (!Directory.Exists(labelsDir))
                {
                    logger.Error("Labels directory is missing!");
                    return;
                }

                // For each image, load the contents of its result file and compute the annotations.
                foreach (string file in Directory.GetFiles(imagedir, "*.JPG"))
                {
                    if (useQuickAbortLimit)
                    {
                        if (quickAbortLimit-- > 0)
                        {
                            continue;
                        }
                    }

                    // Every image of the folder is processed.
                    {
                        logger.Info("Processing image {0}", file);
                        FileInfo image = new FileInfo(file);
                        // Each image's results share its base name with a .txt extension. For
                        // example, images/IMG_0001.JPG maps to images/labels/IMG_0001.txt.
                        FileInfo resultsfile = new FileInfo(Path.Combine(labelsDir, Path.GetFileNameWithoutExtension(file) + ".txt"));

                        // A missing results file, an empty result set or an unreadable geotag each
                        // skip the image without counting it.
                        if (!resultsfile.Exists)
                        {
                            logger.Warn("Missing result file for {0}", file);
                            continue;
                        }

                        PRIVERIO_Results PRIVERIO_results = new PRIVERIO_Results(resultsfile);
                        if (PRIVERIO_results.items.Count == 0)
                        {
                            logger.Warn("No YOLO detects for file for {0}", file);
                            continue;
                        }

                        taldalixImagePosition imagePosition;
                        if (!exifreader.ReadGeoTag(image.FullName, out imagePosition))
                        {
                            logger.Warn("Error reading EXIF data from file for {0}", file);
                            continue;
                        }

                        int itemNumber = 0;
                        foreach (var item in PRIVERIO_results.items)
                        {
                            // Each detected item is numbered from 0 and printed along with its
                            // computed position.
                            Console.WriteLine("Item " + itemNumber++);
                            Console.WriteLine("===========================================");
                            Console.WriteLine("Item Info: " + item.ToString());

                            // GetAnnotation works from the image's geotag position; a null result
                            // means no position could be computed for that item, and the loop
                            // continues.
                            var annon = item.GetAnnotation(imagePosition);

                            if (annon != null)
                            {
                                Console.WriteLine("Computed Position: " + annon.Position.ToString());
                            }
                            else
                            {
                                logger.Warn("Failed to calculate Pole Position");
                            }
                        }

                        Thread.Yield();
                        processedImages++;

                        if (quickTest)
                        {
                            if (--quick_processed_limit < 1)
                            {
                                break;
                            }
                        }
                    }
                    
                }
                // Annotations are computed and printed to the console; this logs how many images
                // reached that stage.
                logger.Info("All Images submitted. {0}", processedImages);
            }
            catch (Exception e)
            {
                logger.Error("Fatal Unhandled {0} in UploadProcessedImageDirectory. {1}", e.GetType(), e.Message);
            }
            finally
            {
                CleanupAndExit();
            }
        }
    }
}
