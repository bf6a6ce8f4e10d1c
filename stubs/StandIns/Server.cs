// Stands in for the TaldaLix server: receives the taldalix-dialect MAVLink that miriRel sends over
// UDP (port TALDALIX_SERVER_PORT of taldalix.conf) and prints each message decoded; sends a command
// or parameter message typed on stdin ("send TALDALIX_COMMAND {json}") to the last sender (or
// "send host:port NAME {json}" to miriRel's server-link port, shown in its log); serves
// the HTTP API at SERVER_ADDRESS (reset sequence, image and annotation uploads) and prints what
// arrives.
using System.Net;
using System.Net.Sockets;
using System.Text;
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class Server
    {
        static int uploads = 0;

        public static int Run(string[] args)
        {
            string confPath = args.Length > 0 ? args[0] : "taldalix.conf";
            JObject conf = JObject.Parse(File.ReadAllText(confPath));
            int udpPort = (int)conf["TALDALIX_SERVER_PORT"];
            string http = (string)conf["SERVER_ADDRESS"];

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            IPEndPoint lastSender = null;
            TaldalixParser parser = new TaldalixParser();
            parser.PacketReceived += (s, msg) => Mav.Print("UDP " + Mav.Describe(msg));
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] data = udp.Receive(ref from);
                    lastSender = from;
                    parser.ParseBytes(data);
                }
            }) { IsBackground = true }.Start();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(http.TrimEnd('/') + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                    Answer(listener.GetContext());
            }) { IsBackground = true }.Start();

            Mav.Print(string.Format("TaldaLix server stand-in: UDP MAVLink on 127.0.0.1:{0}, HTTP API at {1}", udpPort, http));
            Mav.ReadSendLines(() => lastSender, 255, 0, (to, packet) =>
            {
                if (to == null)
                    throw new InvalidOperationException("nothing heard from miriRel yet");
                udp.Send(packet, packet.Length, to);
            });
            return 0;
        }

        static void Answer(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("HTTP {0} {1}", req.HttpMethod, req.Url.PathAndQuery);
            foreach (string h in new[] { "Authorization", "Content-Type", "Accept" })
                if (req.Headers[h] != null)
                    sb.AppendFormat("\n    {0}: {1}", h, req.Headers[h]);
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            sb.Append("\n    ").Append(BodyText(req.ContentType, body).Replace("\n", "\n    "));
            Mav.Print(sb.ToString());

            string answer;
            if (req.HttpMethod != "POST")
            {
                ctx.Response.StatusCode = 405;
                answer = "{\"Status\":\"Method not allowed\"}";
            }
            else if (req.Url.AbsolutePath.Equals("/api/ResetSequenceNumber", StringComparison.OrdinalIgnoreCase))
            {
                string serial = (string)JObject.Parse(Encoding.UTF8.GetString(body))["SerialNumber"];
                answer = string.IsNullOrEmpty(serial) ? "{\"Status\":\"No SerialNumber\"}" : "{\"Status\":\"OK\"}";
            }
            else
            {
                answer = string.Format("{{\"Status\":\"OK\",\"Id\":{0}}}", Interlocked.Increment(ref uploads));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>JSON or text bodies as they are; multipart forms as their fields (files by name and size).</summary>
        static string BodyText(string contentType, byte[] body)
        {
            if (contentType == null || !contentType.StartsWith("multipart/"))
                return Encoding.UTF8.GetString(body);
            string boundary = "--" + contentType.Split("boundary=")[1].Trim('"');
            string raw = Encoding.Latin1.GetString(body);
            StringBuilder sb = new StringBuilder("form:");
            foreach (string part in raw.Split(boundary).Skip(1))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string headers = part.Substring(0, split).Trim();
                string value = part.Substring(split + 4).TrimEnd('\r', '\n', '-');
                bool isFile = headers.Contains("filename=");
                sb.Append("\n  ").Append(headers.Replace("\r\n", "; "))
                  .Append(isFile ? string.Format(" -> {0} bytes", value.Length) : " -> " + value);
            }
            return sb.ToString();
        }
    }
}
