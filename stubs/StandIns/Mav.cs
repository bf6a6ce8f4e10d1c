// Shared by the stand-ins (stands in for no host): MAVLink framing through src/IxneMex, message
// building from a name and JSON fields, printing of decoded messages.
using System.Net;
using System.Text;
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class Mav
    {
        static readonly object consoleLock = new object();

        public static void Print(string line)
        {
            lock (consoleLock)
                Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + line);
        }

        /// <summary>Frames the message NAME (e.g. COMMAND_LONG) with the fields of the JSON object.</summary>
        public static byte[] Build(string name, JObject fields, byte sysid, byte compid)
        {
            var id = Enum.Parse<MAVLink.MAVLINK_MSG_ID>(name, true);
            Type type = typeof(MAVLink).GetNestedType("mavlink_" + name.ToLowerInvariant() + "_t");
            if (type == null)
                throw new ArgumentException("no message class for " + name);
            object payload = fields.ToObject(type);
            return new TaldalixMessage().GenerateMAVLinkPacket(id, payload, sysid, compid);
        }

        /// <summary>The payload's fields as JSON, to read any message without its class.</summary>
        public static JObject Fields(TaldalixMessage msg)
        {
            return msg.payload == null ? new JObject() : JObject.FromObject(msg.payload);
        }

        /// <summary>Name, ids and payload fields; byte arrays holding ASCII text are shown as that text.</summary>
        public static string Describe(TaldalixMessage msg)
        {
            JObject fields = Fields(msg);
            foreach (var field in msg.payload?.GetType().GetFields() ?? Array.Empty<System.Reflection.FieldInfo>())
            {
                if (field.GetValue(msg.payload) is byte[] bytes && bytes.Length > 0 && bytes.All(b => b == 0 || (b >= 32 && b < 127)))
                    fields[field.Name] = Encoding.ASCII.GetString(bytes).TrimEnd('\0');
            }
            return string.Format("{0} sys {1} comp {2} {3}", msg.message_name, msg.system_id, msg.component_id, fields.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Splits the text after "send ": an optional "host:port", then "NAME {json}". Without an
        /// endpoint the message goes to defaultTo.
        /// </summary>
        public static (IPEndPoint to, string name, JObject fields) ParseSend(string text, IPEndPoint defaultTo)
        {
            text = text.Trim();
            IPEndPoint to = defaultTo;
            string first = text.Split(' ')[0];
            if (first.Contains(':'))
            {
                to = IPEndPoint.Parse(first);
                text = text.Substring(first.Length).Trim();
            }
            int space = text.IndexOf(' ');
            if (space < 0)
                return (to, text, new JObject());
            return (to, text.Substring(0, space), JObject.Parse(text.Substring(space + 1)));
        }

        /// <summary>
        /// Reads "send [host:port] NAME {json}" lines from stdin and hands each framed message to
        /// send; then keeps the process alive when stdin ends.
        /// </summary>
        public static void ReadSendLines(Func<IPEndPoint> defaultTo, byte sysid, byte compid, Action<IPEndPoint, byte[]> send)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!line.StartsWith("send "))
                    continue;
                try
                {
                    var (to, name, fields) = ParseSend(line.Substring(5), defaultTo());
                    send(to, Build(name, fields, sysid, compid));
                    Print("sent " + name + (to == null ? "" : " to " + to));
                }
                catch (Exception e)
                {
                    Print("send failed: " + e.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
