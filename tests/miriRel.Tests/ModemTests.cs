using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using miriRel;
using SatelliteManager;
using Xunit;

namespace miriRel.Tests
{
    [Collection("miriRel")]
    public class ModemTests
    {
        /// <summary>
        /// Walks up from the test binaries to the first directory that holds stubs/iridium.py. If
        /// no directory up to the root holds it, dir becomes null and the loop throws a
        /// NullReferenceException.
        /// </summary>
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
            // The process id keeps this link path apart from other test runs on the same machine.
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
                // Polls up to 200 times at 100 ms, so about 20 s, for the script to create the
                // link. The test goes on whether or not the link appears.
                for (int i = 0; i < 200 && !File.Exists(link); i++)
                    Thread.Sleep(100);

                IridiumModemDriver driver = new IridiumModemDriver();
                driver.SetSerialPort(link);
                driver.SetBaudRate(19200);
                driver.SetParity(BuildHelpers.SetParityHelper("N"));
                driver.SetDataBits(8);
                driver.SetStopBits(BuildHelpers.SetStopBitsHelper("One"));
                driver.SetModemHardware(new HardwareController(), false);
                driver.Start();

                driver.GetDeviceInfo();
                Assert.Equal("300434060001234", driver.GetImei());
                Assert.Equal("Iridium", driver.GetManufacturer());
                Assert.Contains("Call Processor Version", driver.GetRevision());

                driver.ReadSatelliteStatus();
                Assert.Equal(3, driver.GetRssi());
                Assert.Equal(2, driver.GetMtPendingMessages());
                driver.CheckBufferActions();
                Assert.Equal(1, driver.GetMtPendingMessages());
                driver.ReadSatelliteStatus();
                driver.CheckBufferActions();
                Assert.Equal(0, driver.GetMtPendingMessages());
            }
            finally
            {
                // Runs even when an assertion fails, so the script is always stopped and reaped
                // and its link file removed.
                modem.Kill();
                modem.WaitForExit();
                File.Delete(link);
            }
            // Each queued text must appear at the end of a "Satellite MT message" log line.
            Assert.Contains(TestLog.log_lines, l => l.StartsWith("Satellite MT message") && l.EndsWith(": first"));
            Assert.Contains(TestLog.log_lines, l => l.StartsWith("Satellite MT message") && l.EndsWith(": second"));
        }

        [Fact]
        public void Sat_NoModemAtPort_LogsTheErrorAndReturnsMinusOne()
        {
            string settings = Path.Combine(Path.GetTempPath(), "miriRel-modemtests-none.json");
            File.WriteAllText(settings, "{ \"SatellitePort\": \"" + Path.Combine(Path.GetTempPath(), "miriRel-modemtests-none") + "\" }");
            // The setting goes into the shared config instance and stays there for later tests.
            // SatellitePort names a path that does not exist.
            taldalixConfig.GetInstance().AppendConfigFile(settings);

            // TestSatellite turns the failure to open that port into an Unhandled log line naming
            // the path, and returns -1.
            Assert.Equal(-1, Program.TestSatellite());
            Assert.Contains(TestLog.log_lines, l => l.StartsWith("Unhandled") && l.Contains("in TestSatellite") && l.Contains("miriRel-modemtests-none"));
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
                // stubs/ goes first, joined with the Unix ':' separator, so its mmcli is found
                // ahead of any other.
                Environment.SetEnvironmentVariable("PATH", Stubs() + ":" + path);
                ModemManagerStatus msm = ModemManagerStatus.GetInstance();
                msm.Update();
                Assert.Equal("registered", msm.State);
                Assert.Equal(41, msm.SignalQuality);
                Assert.Equal("Stand-in Mobile", msm.OperatorName);
                Assert.Equal("lte", msm.AccessTechnology);

                // With no mmcli left on PATH, Update sets State to null and SignalQuality to -1
                // rather than keeping the earlier values or throwing.
                Environment.SetEnvironmentVariable("PATH", path);
                msm.Update();
                Assert.Null(msm.State);
                Assert.Equal(-1, msm.SignalQuality);
            }
            finally
            {
                // Restores PATH and deletes MMCLI_SIGNAL (setting it to null removes it) even when
                // an assertion fails, because the whole test process shares the environment.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("MMCLI_SIGNAL", null);
            }
        }
    }
}
