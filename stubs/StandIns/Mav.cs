// Shared by the stand-ins (stands in for no host): MAVLink framing through src/IxneMex, message
// building from a name and JSON fields, printing of decoded messages.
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

        public static string Describe(TaldalixMessage msg)
        {
            return string.Format("{0} sys {1} comp {2} {3}", msg.message_name, msg.system_id, msg.component_id, msg.toJson());
        }

        /// <summary>Splits "NAME {json}" into its parts.</summary>
        public static (string name, JObject fields) ParseCommand(string text)
        {
            text = text.Trim();
            int space = text.IndexOf(' ');
            if (space < 0)
                return (text, new JObject());
            return (text.Substring(0, space), JObject.Parse(text.Substring(space + 1)));
        }
    }
}
