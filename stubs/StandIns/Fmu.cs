// Stands in for the ArduPilot flight controller (FMU) of the vehicle: every second sends HEARTBEAT
// (quadrotor, ArduPilot, mode STABILIZE), SYS_STATUS, GLOBAL_POSITION_INT (slowly moving) and
// every fifth second a STATUSTEXT, over UDP to miriRel's FMU port or over a serial pty (socat pair);
// prints what it gets and answers as an autopilot: PARAM_SET -> PARAM_VALUE, COMMAND_LONG ->
// COMMAND_ACK, MISSION_COUNT -> MISSION_REQUEST(_INT) per item then MISSION_ACK, MISSION_CLEAR_ALL
// -> MISSION_ACK. "send NAME {json}" on stdin sends any message.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class Fmu
    {
        const byte SysId = 1, CompId = 1;
        static Action<byte[]> write;
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        // Mission upload in progress: how many items, and whether the GCS sends the _INT form.
        static int missionCount = 0;
        static bool missionInt = false;

        public static int Run(string[] args)
        {
            string target = args.Length > 0 ? args[0] : "127.0.0.1:14550";
            TaldalixParser parser = new TaldalixParser();
            parser.PacketReceived += (s, msg) => Handle(msg);

            if (target.StartsWith("/"))
            {
                FileStream port = new FileStream(target, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
                object writeLock = new object();
                write = data => { lock (writeLock) { port.Write(data, 0, data.Length); port.Flush(); } };
                new Thread(() =>
                {
                    byte[] buf = new byte[1024];
                    int n;
                    while ((n = port.Read(buf, 0, buf.Length)) > 0)
                        parser.ParseBytes(buf.Take(n).ToArray());
                }) { IsBackground = true }.Start();
            }
            else
            {
                IPEndPoint remote = IPEndPoint.Parse(target);
                UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                write = data => udp.Send(data, data.Length, remote);
                new Thread(() =>
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        try
                        {
                            parser.ParseBytes(udp.Receive(ref from));
                        }
                        catch (SocketException)
                        {
                            // miriRel not listening yet (port unreachable); keep going.
                        }
                    }
                }) { IsBackground = true }.Start();
            }
            Mav.Print("FMU stand-in sysid " + SysId + " talking to " + target);

            new Thread(Telemetry) { IsBackground = true }.Start();

            Mav.ReadSendLines(() => null, SysId, CompId, (to, packet) => write(packet));
            return 0;
        }

        static void Send(string name, object fields)
        {
            try
            {
                write(Mav.Build(name, JObject.FromObject(fields), SysId, CompId));
            }
            catch (Exception e)
            {
                Mav.Print("send " + name + " failed: " + e.Message);
            }
        }

        static void Telemetry()
        {
            Stopwatch boot = Stopwatch.StartNew();
            for (int tick = 0; ; tick++)
            {
                // type 2 = quadrotor, autopilot 3 = ArduPilot, custom_mode 0 = STABILIZE, state 4 = active
                Send("HEARTBEAT", new { type = 2, autopilot = 3, base_mode = 81, custom_mode = 0, system_status = 4, mavlink_version = 3 });
                Send("SYS_STATUS", new { voltage_battery = 15800 - tick, current_battery = 1200, battery_remaining = Math.Max(0, 95 - tick / 60) });
                Send("GLOBAL_POSITION_INT", new
                {
                    time_boot_ms = (uint)boot.ElapsedMilliseconds,
                    lat = 473977418 + tick * 10,
                    lon = 85455938 + tick * 10,
                    alt = 488000,
                    relative_alt = 10000,
                    hdg = 9000
                });
                if (tick % 5 == 0)
                    Send("STATUSTEXT", new { severity = 6, text = "FMU stand-in up " + tick + " s" });
                Thread.Sleep(1000);
            }
        }

        static void Handle(TaldalixMessage msg)
        {
            Mav.Print("got " + Mav.Describe(msg));
            JObject f = Mav.Fields(msg);
            byte gcsSys = msg.system_id, gcsComp = msg.component_id;
            switch (msg.message_name)
            {
                case "PARAM_SET":
                    string id = (string)f["param_id"];
                    parameters[id] = (float)f["param_value"];
                    Send("PARAM_VALUE", new { param_id = id, param_value = parameters[id], param_type = f["param_type"], param_count = parameters.Count, param_index = 0 });
                    break;
                case "COMMAND_LONG":
                    Send("COMMAND_ACK", new { command = f["command"], result = 0, target_system = gcsSys, target_component = gcsComp });
                    break;
                case "MISSION_CLEAR_ALL":
                    missionCount = 0;
                    Send("MISSION_ACK", new { target_system = gcsSys, target_component = gcsComp, type = 0 });
                    break;
                case "MISSION_COUNT":
                    missionCount = (int)f["count"];
                    missionInt = false;
                    RequestItem(0, gcsSys, gcsComp);
                    break;
                case "MISSION_ITEM":
                case "MISSION_ITEM_INT":
                    missionInt = msg.message_name == "MISSION_ITEM_INT";
                    int seq = (int)f["seq"];
                    if (seq + 1 < missionCount)
                        RequestItem(seq + 1, gcsSys, gcsComp);
                    else
                        Send("MISSION_ACK", new { target_system = gcsSys, target_component = gcsComp, type = 0 });
                    break;
            }
        }

        static void RequestItem(int seq, byte gcsSys, byte gcsComp)
        {
            if (missionCount == 0)
                Send("MISSION_ACK", new { target_system = gcsSys, target_component = gcsComp, type = 0 });
            else
                Send(missionInt ? "MISSION_REQUEST_INT" : "MISSION_REQUEST", new { target_system = gcsSys, target_component = gcsComp, seq = seq });
        }
    }
}
