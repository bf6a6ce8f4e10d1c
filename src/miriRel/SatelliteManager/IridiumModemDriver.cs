using System;
using System.Collections.Generic;
using System.Device.Gpio;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using NLog;

namespace SatelliteManager
{
    /// <summary>
    /// Driver for the Iridium 9602/9603 short burst data (SBD) modem on a serial port. Start opens
    /// the port and a reader thread collects the modem's reply lines; each request sends one AT
    /// command and waits for its final OK or ERROR.
    /// </summary>
    public class IridiumModemDriver
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // An SBD session with the gateway can take about a minute; other commands answer at once.
        private const int COMMAND_TIMEOUT_MS = 10000;
        private const int SESSION_TIMEOUT_MS = 90000;

        private string portName;
        private int baudRate = 19200;
        private Parity parity = Parity.None;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;

        private HardwareController hardware;
        private bool useHardware;

        private SerialPort port;
        private Thread readerThread;

        // The command in progress and its reply, filled by the reader thread.
        private readonly object commandLock = new object();
        private readonly object replyLock = new object();
        private string pendingCommand;
        private List<string> replyLines = new List<string>();
        private string resultCode;
        private readonly ManualResetEventSlim replyDone = new ManualResetEventSlim(false);

        // What the modem reported
        private string imei;
        private string revision;
        private string manufacturer;
        private int rssi = -1;
        private int moFlag;
        private int momsn;
        private int mtFlag;
        private int mtmsn = -1;
        private int raFlag;
        private int mtPending;

        public void SetSerialPort(string portName) { this.portName = portName; }
        public void SetBaudRate(int baud) { baudRate = baud; }
        public void SetParity(Parity parity) { this.parity = parity; }
        public void SetDataBits(int dataBits) { this.dataBits = dataBits; }
        public void SetStopBits(StopBits stopBits) { this.stopBits = stopBits; }

        /// <summary>
        /// The GPIO lines of the modem; used only when useHardware is true.
        /// </summary>
        public void SetModemHardware(HardwareController hardware, bool useHardware)
        {
            this.hardware = hardware;
            this.useHardware = useHardware;
        }

        public string GetImei() { return imei; }
        public string GetRevision() { return revision; }
        public string GetManufacturer() { return manufacturer; }
        public int GetRssi() { return rssi; }
        public int GetMtPendingMessages() { return mtPending; }

        /// <summary>
        /// Switches the modem on (Sleep line high) when the hardware is used, opens the serial
        /// port and starts the thread that reads the modem's replies.
        /// </summary>
        public void Start()
        {
            if (useHardware)
                hardware.Write("Sleep", PinValue.High);

            port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            port.NewLine = "\r";
            port.ReadTimeout = 500;
            port.WriteTimeout = COMMAND_TIMEOUT_MS;
            log.Info("Opening the satellite modem at {0}:{1}", portName, baudRate);
            port.Open();

            readerThread = new Thread(ReadReplies) { IsBackground = true, Name = "IridiumReader" };
            readerThread.Start();
        }

        /// <summary>
        /// Reads manufacturer (AT+CGMI), revision (AT+CGMR) and IMEI (AT+CGSN).
        /// </summary>
        public void GetDeviceInfo()
        {
            manufacturer = string.Join(" ", SendCommand("AT+CGMI"));
            revision = string.Join("; ", SendCommand("AT+CGMR"));
            imei = string.Join("", SendCommand("AT+CGSN"));
        }

        /// <summary>
        /// Reads the signal strength (AT+CSQ, 0..5) and the SBD status (AT+SBDSX: MO flag, MOMSN,
        /// MT flag, MTMSN, ring alert flag, messages waiting at the gateway).
        /// </summary>
        public void ReadSatelliteStatus()
        {
            rssi = ReadFields(SendCommand("AT+CSQ"), "+CSQ:")[0];

            int[] status = ReadFields(SendCommand("AT+SBDSX"), "+SBDSX:");
            moFlag = status[0];
            momsn = status[1];
            mtFlag = status[2];
            mtmsn = status[3];
            raFlag = status[4];
            mtPending = status[5];
            log.Debug("Satellite SBD status: MO flag {0}, MOMSN {1}, MT flag {2}, MTMSN {3}, ring alert {4}, waiting {5}",
                moFlag, momsn, mtFlag, mtmsn, raFlag, mtPending);

            if (useHardware)
                log.Info("Satellite lines: network available {0}, ring indicator {1}", hardware.Read("NA"), hardware.Read("Ring"));
        }

        /// <summary>
        /// Collects a mobile-terminated message when one is pending: after a ring alert or with
        /// messages waiting at the gateway an SBD session (AT+SBDIX) moves one into the MT buffer;
        /// a message in the MT buffer is read (AT+SBDRT), logged and cleared (AT+SBDD1).
        /// </summary>
        public void CheckBufferActions()
        {
            if (mtFlag == 0 && (raFlag == 1 || mtPending > 0))
            {
                // MO status, MOMSN, MT status, MTMSN, MT length, MT queued
                int[] session = ReadFields(SendCommand("AT+SBDIX", SESSION_TIMEOUT_MS), "+SBDIX:");
                log.Info("Satellite SBD session: MO status {0}, MT status {1}, MTMSN {2}, MT length {3}, MT queued {4}",
                    session[0], session[2], session[3], session[4], session[5]);
                // MT status 2: the mailbox check failed (e.g. no network); try again next time
                if (session[2] == 2)
                    return;
                raFlag = 0;
                mtPending = session[5];
                if (session[2] == 1)
                {
                    mtFlag = 1;
                    mtmsn = session[3];
                }
            }

            if (mtFlag == 1)
            {
                // "+SBDRT:" then the message text
                string message = string.Join("\n", SendCommand("AT+SBDRT").SkipWhile(l => !l.StartsWith("+SBDRT:")).Skip(1));
                log.Info("Satellite MT message {0}: {1}", mtmsn, message);
                SendCommand("AT+SBDD1");
                mtFlag = 0;
                mtmsn = -1;
            }
        }

        /// <summary>
        /// The integers of the reply line that starts with prefix, e.g. "+SBDSX: 0, 5, 1, 12, 0, 2".
        /// </summary>
        public static int[] ParseFields(string line, string prefix)
        {
            if (!line.StartsWith(prefix))
                throw new FormatException(string.Format("Expected {0} reply, got {1}", prefix, line));
            return line.Substring(prefix.Length).Split(',').Select(f => int.Parse(f.Trim())).ToArray();
        }

        private static int[] ReadFields(List<string> reply, string prefix)
        {
            string line = reply.FirstOrDefault(l => l.StartsWith(prefix));
            if (line == null)
                throw new FormatException(string.Format("No {0} in the satellite modem's reply: {1}", prefix, string.Join(" | ", reply)));
            return ParseFields(line, prefix);
        }

        /// <summary>
        /// Sends one AT command and returns its reply lines (echo and blank lines left out). Throws
        /// when the modem answers ERROR or does not answer in time.
        /// </summary>
        private List<string> SendCommand(string command, int timeoutMs = COMMAND_TIMEOUT_MS)
        {
            lock (commandLock)
            {
                if (port == null || !port.IsOpen)
                    throw new IOException("The satellite modem port is not open");
                lock (replyLock)
                {
                    replyLines = new List<string>();
                    resultCode = null;
                    pendingCommand = command;
                    replyDone.Reset();
                }
                port.Write(command + "\r");
                if (!replyDone.Wait(timeoutMs))
                    throw new TimeoutException(string.Format("The satellite modem did not answer {0} within {1} ms", command, timeoutMs));
                if (resultCode != "OK")
                    throw new IOException(string.Format("The satellite modem answered {0} to {1}", resultCode, command));
                return replyLines;
            }
        }

        /// <summary>
        /// Reader thread: sorts the modem's lines into the reply of the command in progress. It
        /// ends when the port fails or is closed.
        /// </summary>
        private void ReadReplies()
        {
            while (true)
            {
                string line;
                try
                {
                    line = port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e)
                {
                    log.Error("Satellite modem reader stopped: {0}", e.Message);
                    return;
                }

                if (line.Length == 0)
                    continue;
                if (line == "SBDRING")
                {
                    log.Info("Satellite ring alert: a message waits at the gateway");
                    continue;
                }
                lock (replyLock)
                {
                    if (pendingCommand == null)
                        log.Debug("Satellite modem says: {0}", line);
                    else if (line == "OK" || line == "ERROR")
                    {
                        resultCode = line;
                        pendingCommand = null;
                        replyDone.Set();
                    }
                    else if (line != pendingCommand)
                        replyLines.Add(line);
                }
            }
        }
    }
}
