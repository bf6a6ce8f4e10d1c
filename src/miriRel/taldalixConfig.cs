using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace miriRel
{
    /// <summary>
    /// The settings of the program. appsettings.json beside the binary is the base and must
    /// exist; AppendConfigFile layers more JSON files on top (a later file wins for a key).
    /// </summary>
    public class taldalixConfig
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static taldalixConfig _instance = null;
        private static readonly object _padlock = new object();

        // Every JSON file in the order it was added, base first.
        private readonly List<string> files = new List<string>();

        public IConfigurationRoot appConfig { get; private set; }

        private taldalixConfig()
        {
            files.Add(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
            Build();
        }

        /// <summary>
        /// Throws FileNotFoundException while appsettings.json is missing.
        /// </summary>
        public static taldalixConfig GetInstance()
        {
            lock (_padlock)
            {
                if (_instance == null)
                    _instance = new taldalixConfig();
                return _instance;
            }
        }

        private void Build()
        {
            var builder = new ConfigurationBuilder();
            foreach (string file in files)
                builder.AddJsonFile(file, optional: false, reloadOnChange: false);
            appConfig = builder.Build();
        }

        public void AppendConfigFile(string path)
        {
            lock (_padlock)
            {
                string full = Path.GetFullPath(path);
                if (files.Contains(full))
                    return;
                files.Add(full);
                try
                {
                    Build();
                }
                catch
                {
                    files.Remove(full);
                    throw;
                }
                log.Debug("Added config file {0}", full);
            }
        }

        public bool Contains(string key)
        {
            return appConfig.GetSection(key).Value != null;
        }

        public string GetConfigString(string key, string defaultValue = null)
        {
            return appConfig[key] ?? defaultValue;
        }

        public long GetConfigInteger(string key, long defaultValue)
        {
            return long.TryParse(appConfig[key], out long value) ? value : defaultValue;
        }

        public bool GetConfigBool(string key, bool defaultValue)
        {
            return bool.TryParse(appConfig[key], out bool value) ? value : defaultValue;
        }

        /// <summary>
        /// Sets the key in the file that holds it (the last one that has it; the base file when
        /// none does), writes that file and reloads the settings.
        /// </summary>
        public void UpdateConfig(string key, object value)
        {
            lock (_padlock)
            {
                string target = files[0];
                JObject targetJson = null;
                foreach (string file in files)
                {
                    JObject json = JObject.Parse(File.ReadAllText(file));
                    if (file == target || json.Properties().Any(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase)))
                    {
                        target = file;
                        targetJson = json;
                    }
                }

                JProperty existing = targetJson.Properties().FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                targetJson[existing?.Name ?? key] = JToken.FromObject(value);
                File.WriteAllText(target, targetJson.ToString(Formatting.Indented));
                Build();
                log.Info("Config {0} set to {1} in {2}", key, value, target);
            }
        }
    }
}
