// Entry of the stand-ins for the hosts miriRel talks to; the first argument picks one:
//   server [taldalix.conf]                    TaldaLix server (UDP MAVLink + HTTP API)
//   fmu [host:port | /dev/pty]                ArduPilot flight controller (FMU)
//   peer <port | group:port> [interface]      ground station, ATAK or gimbal UDP peer
// Lines typed on stdin: "send NAME {json}" sends that MAVLink message (peer: "send host:port NAME {json}" too).
namespace StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            string[] rest = args.Skip(1).ToArray();
            switch (mode)
            {
                case "server": return Server.Run(rest);
                case "fmu": return Fmu.Run(rest);
                case "peer": return Peer.Run(rest);
                default:
                    Console.Error.WriteLine("usage: StandIns server [taldalix.conf] | fmu [host:port | /dev/pty] | peer <port | group:port> [interface]");
                    return 2;
            }
        }
    }
}
