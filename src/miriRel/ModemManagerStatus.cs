using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Singleton view of the cellular modem as ModemManager reports it. Update asks the mmcli
    /// client for the first modem (mmcli -L -K, then mmcli -m index -K) and logs its state, signal
    /// quality, operator and access technology.
    /// </summary>
    public class ModemManagerStatus
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private static ModemManagerStatus _instance = null;
        private static readonly object _padlock = new object();

        private const string DBUS_MODEM_PATH = "/org/freedesktop/ModemManager1/Modem/";

        // Last values read; null (or -1) when mmcli or the modem did not answer.
        public string State { get; private set; }
        public int SignalQuality { get; private set; } = -1;
        public string OperatorName { get; private set; }
        public string AccessTechnology { get; private set; }

        private ModemManagerStatus() { }

        public static ModemManagerStatus GetInstance()
        {
            lock (_padlock)
            {
                if (_instance == null)
                    _instance = new ModemManagerStatus();
                return _instance;
            }
        }

        /// <summary>
        /// Reads the first modem's status from mmcli and logs it. A missing mmcli, a failing mmcli
        /// or no modem is logged and leaves the values unknown.
        /// </summary>
        public void Update()
        {
            State = null;
            SignalQuality = -1;
            OperatorName = null;
            AccessTechnology = null;

            Dictionary<string, string> list = RunMmcli("-L -K");
            if (list == null)
                return;
            list.TryGetValue("modem-list.value[1]", out string path);
            if (path == null || !path.StartsWith(DBUS_MODEM_PATH))
            {
                log.Warn("ModemManager reports no modem");
                return;
            }
            string index = path.Substring(DBUS_MODEM_PATH.Length);

            Dictionary<string, string> modem = RunMmcli("-m " + index + " -K");
            if (modem == null)
                return;
            State = Value(modem, "modem.generic.state");
            SignalQuality = int.TryParse(Value(modem, "modem.generic.signal-quality.value"), out int quality) ? quality : -1;
            OperatorName = Value(modem, "modem.3gpp.operator-name");
            AccessTechnology = Value(modem, "modem.generic.access-technologies.value[1]");

            log.Info("Modem {0}: state {1}, signal quality {2}%, operator {3}, access technology {4}",
                index, State, SignalQuality, OperatorName ?? "none", AccessTechnology ?? "none");
        }

        /// <summary>
        /// Runs mmcli with the given arguments and returns its key-value output, or null after
        /// logging why it failed.
        /// </summary>
        private static Dictionary<string, string> RunMmcli(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mmcli", arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            try
            {
                using (Process p = Process.Start(info))
                {
                    var error = p.StandardError.ReadToEndAsync();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        log.Error("mmcli {0} failed ({1}): {2}", arguments, p.ExitCode, error.Result.Trim());
                        return null;
                    }
                    return ParseKeyValues(output);
                }
            }
            catch (Win32Exception e)
            {
                log.Error("Cannot run mmcli (is ModemManager installed?): {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses mmcli's key-value output (-K), one "key : value" per line.
        /// </summary>
        public static Dictionary<string, string> ParseKeyValues(string output)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in output.Split('\n'))
            {
                int colon = line.IndexOf(" : ");
                if (colon > 0)
                    values[line.Substring(0, colon).Trim()] = line.Substring(colon + 3).Trim();
            }
            return values;
        }

        // mmcli prints "--" for an empty value
        private static string Value(Dictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out string value) && value != "--" ? value : null;
        }
    }
}
