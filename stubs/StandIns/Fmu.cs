// Stands in for the ArduPilot flight controller (FMU) of the vehicle: every second sends HEARTBEAT
// (quadrotor, ArduPilot, mode STABILIZE), SYS_STATUS, GLOBAL_POSITION_INT (slowly moving) and
// every fifth second a STATUSTEXT, over UDP to miriRel's FMU port or over a serial pty (socat pair);
// prints what it gets and answers as an autopilot: PARAM_SET and PARAM_REQUEST_READ -> PARAM_VALUE,
// COMMAND_LONG -> COMMAND_ACK, MISSION_COUNT -> MISSION_REQUEST per item then MISSION_ACK,
// MISSION_CLEAR_ALL -> MISSION_ACK. "send NAME {json}" on stdin sends any message.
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
        // A few parameters at their ArduPilot Copter defaults; PARAM_SET adds or changes any.
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float> {
            ["WPNAV_RADIUS"] = 200, ["WPNAV_SPEED"] = 1000, ["RTL_ALT"] = 1500, ["FENCE_ENABLE"] = 0, ["FENCE_ALT_MAX"] = 100,
            ["FENCE_RADIUS"] = 300, ["BATT_LOW_VOLT"] = 0, ["BATT_FS_LOW_ACT"] = 0, ["FS_THR_ENABLE"] = 1, ["FS_EKF_ACTION"] = 1
        };
        // Mission upload in progress: how many items. Like ArduPilot, each item is asked for with
        // MISSION_REQUEST, whichever form the GCS sends.
        static int missionCount = 0;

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
            JObject fields = Mav.Fields(msg);
            byte gcsSys = msg.system_id, gcsComp = msg.component_id;
            switch (msg.message_name)
            {
                // Any name is accepted and added, and the reply always carries param_index 0.
                // ArduPilot ignores a PARAM_SET for a name it does not have.
                case "PARAM_SET":
                    string id = (string)fields["param_id"];
                    parameters[id] = (float)fields["param_value"];
                    Send("PARAM_VALUE", new { param_id = id, param_value = parameters[id], param_type = fields["param_type"], param_count = parameters.Count, param_index = 0 });
                    break;
                // Looks the parameter up by param_id only, even when param_index is set. ArduPilot
                // reads by index whenever the index is not -1.
                case "PARAM_REQUEST_READ":
                    string name = (string)fields["param_id"];
                    if (parameters.ContainsKey(name))
                        Send("PARAM_VALUE", new { param_id = name, param_value = parameters[name], param_type = 9, param_count = parameters.Count, param_index = parameters.Keys.ToList().IndexOf(name) });
                    break;
                // Every command is acknowledged as accepted (result 0) and nothing is executed.
                // ArduPilot answers commands it does not support with MAV_RESULT_UNSUPPORTED.
                case "COMMAND_LONG":
                    Send("COMMAND_ACK", new { command = fields["command"], result = 0, target_system = gcsSys, target_component = gcsComp });
                    break;
                case "MISSION_CLEAR_ALL":
                    missionCount = 0;
                    Send("MISSION_ACK", new { target_system = gcsSys, target_component = gcsComp, type = 0 });
                    break;
                case "MISSION_COUNT":
                    missionCount = (int)fields["count"];
                    RequestItem(0, gcsSys, gcsComp);
                    break;
                // Items are not stored, and seq is not checked against the item requested. A
                // MISSION_REQUEST_LIST download also gets no answer here, whereas ArduPilot
                // replies with MISSION_COUNT.
                case "MISSION_ITEM":
                case "MISSION_ITEM_INT":
                    int seq = (int)fields["seq"];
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
                Send("MISSION_REQUEST", new { target_system = gcsSys, target_component = gcsComp, seq = seq });
        }
    }
}
