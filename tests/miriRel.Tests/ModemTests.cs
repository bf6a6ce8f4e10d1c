using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using miriRel;
using SatelliteManager;
using Xunit;

namespace miriRel.Tests
{
    [Collection("miriRel")]
    public class ModemTests
    {
        private static string Stubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "iridium.py")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }

        // The sat job: the driver, set up as TestSatellite does, against the modem stand-in with two
        // messages waiting at the gateway.
        [Fact]
        public void Sat_ReadsModemAndCollectsWaitingMessages()
        {
            string link = Path.Combine(Path.GetTempPath(), "miriRel-modemtests-" + Environment.ProcessId);
            ProcessStartInfo info = new ProcessStartInfo("python3")
            {
                ArgumentList = { Path.Combine(Stubs(), "iridium.py"), "--link", link, "--imei", "300434060001234",
                                 "--csq", "3", "--queue", "first", "--queue", "second" },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using Process modem = Process.Start(info);
            try
            {
                for (int i = 0; i < 200 && !File.Exists(link); i++)
                    Thread.Sleep(100);

                IridiumModemDriver s = new IridiumModemDriver();
                s.SetSerialPort(link);
                s.SetBaudRate(19200);
                s.SetParity(BuildHelpers.SetParityHelper("N"));
                s.SetDataBits(8);
                s.SetStopBits(BuildHelpers.SetStopBitsHelper("One"));
                s.SetModemHardware(new HardwareController(), false);
                s.Start();

                s.GetDeviceInfo();
                Assert.Equal("300434060001234", s.GetImei());
                Assert.Equal("Iridium", s.GetManufacturer());
                Assert.Contains("Call Processor Version", s.GetRevision());

                s.ReadSatelliteStatus();
                Assert.Equal(3, s.GetRssi());
                Assert.Equal(2, s.GetMtPendingMessages());
                s.CheckBufferActions();
                Assert.Equal(1, s.GetMtPendingMessages());
                s.ReadSatelliteStatus();
                s.CheckBufferActions();
                Assert.Equal(0, s.GetMtPendingMessages());
            }
            finally
            {
                modem.Kill();
                modem.WaitForExit();
                File.Delete(link);
            }
            string log = modem.StandardOutput.ReadToEnd();
            Assert.Contains("+SBDRT: first", log);
            Assert.Contains("+SBDRT: second", log);
        }

        [Fact]
        public void Sat_NoModemAtPort_StartFails()
        {
            IridiumModemDriver s = new IridiumModemDriver();
            s.SetSerialPort(Path.Combine(Path.GetTempPath(), "miriRel-modemtests-none"));
            Assert.ThrowsAny<Exception>(() => s.Start());
        }

        // The mmcli job: Update against the mmcli stand-in, then with no mmcli on PATH (these
        // machines have no ModemManager). PATH only ever gains stubs/ for the other tests.
        [Fact]
        public void Mmcli_UpdateReadsModemStatus_AndSurvivesMissingMmcli()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                Environment.SetEnvironmentVariable("MMCLI_SIGNAL", "41");
                Environment.SetEnvironmentVariable("PATH", Stubs() + ":" + path);
                ModemManagerStatus msm = ModemManagerStatus.GetInstance();
                msm.Update();
                Assert.Equal("registered", msm.State);
                Assert.Equal(41, msm.SignalQuality);
                Assert.Equal("Stand-in Mobile", msm.OperatorName);
                Assert.Equal("lte", msm.AccessTechnology);

                Environment.SetEnvironmentVariable("PATH", path);
                msm.Update();
                Assert.Null(msm.State);
                Assert.Equal(-1, msm.SignalQuality);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("MMCLI_SIGNAL", null);
            }
        }

        [Fact]
        public void ParseFields_ReadsAtReplies_AndRejectsOtherReplies()
        {
            Assert.Equal(new[] { 5 }, IridiumModemDriver.ParseFields("+CSQ:5", "+CSQ:"));
            Assert.Equal(new[] { 0, 5, 1, 12, 1, 3 }, IridiumModemDriver.ParseFields("+SBDSX: 0, 5, 1, 12, 1, 3", "+SBDSX:"));
            Assert.Equal(new[] { 32, 7, 2, 0, 0, 0 }, IridiumModemDriver.ParseFields("+SBDIX: 32, 7, 2, 0, 0, 0", "+SBDIX:"));
            Assert.Throws<FormatException>(() => IridiumModemDriver.ParseFields("+SBDS: 0, 5, 1, 12", "+SBDSX:"));
        }

        [Fact]
        public void ParseKeyValues_ReadsMmcliKeyValueOutput()
        {
            var values = ModemManagerStatus.ParseKeyValues(
                "modem.generic.state                             : connected\n" +
                "modem.3gpp.operator-name                        : Net : One\n" +
                "modem.generic.state-failed-reason               : --\n" +
                "garbage line\n");
            Assert.Equal("connected", values["modem.generic.state"]);
            Assert.Equal("Net : One", values["modem.3gpp.operator-name"]);
            Assert.Equal("--", values["modem.generic.state-failed-reason"]);
            Assert.Equal(3, values.Count);
        }

        [Fact]
        public void BuildHelpers_NamesToSerialSettings()
        {
            Assert.Equal(Parity.None, BuildHelpers.SetParityHelper("N"));
            Assert.Equal(Parity.Even, BuildHelpers.SetParityHelper("even"));
            Assert.Throws<ArgumentException>(() => BuildHelpers.SetParityHelper("X"));
            Assert.Equal(StopBits.One, BuildHelpers.SetStopBitsHelper("One"));
            Assert.Equal(StopBits.OnePointFive, BuildHelpers.SetStopBitsHelper("onepointfive"));
            Assert.Throws<ArgumentException>(() => BuildHelpers.SetStopBitsHelper("1.5"));
        }
    }
}
