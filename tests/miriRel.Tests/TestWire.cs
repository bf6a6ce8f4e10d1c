using System.Net;
using System.Net.Sockets;
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel.Tests
{
    /// <summary>
    /// What the tests share to talk to miriRel: the settings files of the build with overrides,
    /// MAVLink frames, and reading them off a UDP socket.
    /// </summary>
    internal static class TestWire
    {
        internal static readonly TimeSpan wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Copies of the three settings files of the build in a fresh folder (or in dir), with overrides.
        /// </summary>
        internal static FileInfo[] settings(object proxy = null, object taldalix = null, object video = null, string dir = null)
        {
            dir ??= Directory.CreateTempSubdirectory("settings").FullName;
            var files = new List<FileInfo>();
            foreach (var (name, changes) in new[] { ("miriRel.conf", proxy), ("taldalix.conf", taldalix), ("video.conf", video) })
            {
                JObject json = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name)));
                if (changes != null)
                    json.Merge(JObject.FromObject(changes));
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, json.ToString());
                files.Add(new FileInfo(path));
            }
            return files.ToArray();
        }

        internal static byte[] frame(MAVLINK_MSG_ID id, object payload, byte sysid = 255, byte compid = 190)
        {
            return new TaldalixMessage().GenerateMAVLinkPacket(id, payload, sysid, compid);
        }

        /// <summary>
        /// Reads datagrams until a MAVLink message matches; returns it (null on timeout).
        /// </summary>
        internal static TaldalixMessage receive(UdpClient client, Func<TaldalixMessage, bool> match, Action<IPEndPoint> sender = null)
        {
            var parser = new TaldalixParser();
            TaldalixMessage found = null;
            parser.PacketReceived += (s, m) => { if (found == null && match(m)) found = m; };
            for (DateTime end = DateTime.UtcNow + wait; found == null && DateTime.UtcNow < end;)
            {
                var task = client.ReceiveAsync();
                if (!task.Wait(end - DateTime.UtcNow))
                    break;
                sender?.Invoke(task.Result.RemoteEndPoint);
                parser.ParseBytes(task.Result.Buffer);
            }
            return found;
        }
    }
}
