using System;
using System.Collections.Generic;
using System.Net.Http;
using IxneMex.Mavlink;
using Newtonsoft.Json;
using NLog;

namespace miriRel
{
    /// <summary>
    /// A detected piece of infrastructure at a ground position, as the server's annotation API
    /// takes it.
    /// </summary>
    public class taldalixInfrastructureAnnotation
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public string Name { get; set; }
        public string Color { get; set; }
        public int Confidence { get; set; }
        public int Damage { get; set; }
        public MAVLink.INFRASTRUCTURE_TYPES InfrastructureType { get; set; }
        public taldalixPosition Position { get; set; }

        public taldalixInfrastructureAnnotation(taldalixPosition position)
        {
            Position = position;
        }

        /// <summary>
        /// Posts the annotation; a failed request throws.
        /// </summary>
        public void UploadAnnotation()
        {
            var req = new Dictionary<string, object>
            {
                { "Name", Name },
                { "Color", Color },
                { "Confidence", Confidence },
                { "Damage", Damage },
                { "InfrastructureType", InfrastructureType.ToString() },
                { "Latitude", Position.lat },
                { "Longitude", Position.lon },
                { "Altitude", Position.alt }
            };
            string content = JsonConvert.SerializeObject(req, Formatting.Indented);
            log.Info("Uploading annotation {0} at {1}", Name, Position);
            taldalixAnnotationManager.Post("/api/UploadAnnotation", new StringContent(content, System.Text.Encoding.UTF8, "application/json"));
        }
    }

    /// <summary>
    /// The HTTP client the image and annotation uploads share: SERVER_ADDRESS with the
    /// DEVICE_TOKEN bearer, as ResetSequenceCounter talks to the server.
    /// </summary>
    public static class taldalixAnnotationManager
    {
        private static HttpClient client;
        private static readonly object padlock = new object();

        /// <summary>
        /// Throws when the server can not be reached or does not answer with success.
        /// </summary>
        internal static void Post(string path, HttpContent content)
        {
            HttpClient c;
            lock (padlock)
            {
                if (client == null)
                {
                    taldalixConfig cfg = taldalixConfig.GetInstance();
                    client = new HttpClient();
                    client.BaseAddress = new Uri(cfg.GetConfigString("SERVER_ADDRESS", "https://telemetry-server.example"));
                    client.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", cfg.GetConfigString("DEVICE_TOKEN")));
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.Timeout = new TimeSpan(0, 0, 30);
                }
                c = client;
            }
            using (var response = c.PostAsync(path, content).Result)
            {
                response.EnsureSuccessStatusCode();
            }
        }

        public static void Shutdown()
        {
            lock (padlock)
            {
                client?.Dispose();
                client = null;
            }
        }
    }
}
