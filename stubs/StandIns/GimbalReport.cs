// Stands in for the camera gimbal's system report (used by the gimbal peer): "send SYSREPORT {json}"
// frames the gimbal's 59-byte packed system report from the JSON fields (roll, pitch, fov in degrees,
// recordingStatus, systemMode, ...; others 0) as a V2_EXTENSION of message_type 0, its body right
// after message_type. cpu_temp and cam_temp are -99 (not enabled) unless given, as the gimbal sends.
using IxneMex.Mavlink;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class GimbalReport
    {
        static readonly (string name, char kind)[] Layout =
        {
            ("roll", 'f'), ("pitch", 'f'), ("fov", 'f'), ("trackerStatus", 'b'), ("recordingStatus", 'b'),
            ("activeSensor", 'b'), ("irSensorPolarity", 'b'), ("systemMode", 'b'), ("laserStatus", 'b'),
            ("trackerROI_x", 's'), ("trackerROI_y", 's'), ("single_yaw_cmd", 'f'), ("snapshot_busy", 'b'),
            ("cpu_temp", 'f'), ("camera_ver", 'f'), ("trip2_ver", 'i'), ("bit_status", 'u'), ("status_flags", 'b'),
            ("camera_type", 'b'), ("roll_rate", 'f'), ("pitch_rate", 'f'), ("cam_temp", 'f'), ("roll_derot_angle", 'f')
        };

        public static byte[] Build(JObject fields, byte sysid, byte compid)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            foreach (var (name, kind) in Layout)
            {
                JToken value = fields[name] ?? (name.EndsWith("_temp") ? -99 : 0);
                switch (kind)
                {
                    case 'f': writer.Write((float)value); break;
                    case 'b': writer.Write((byte)value); break;
                    case 's': writer.Write((short)value); break;
                    case 'i': writer.Write((int)value); break;
                    default: writer.Write((ushort)value); break;
                }
            }
            byte[] report = body.ToArray();
            var ext = new MAVLink.mavlink_v2_extension_t
            {
                message_type = 0,
                target_network = report[0],
                target_system = report[1],
                target_component = report[2],
                payload = new byte[249]
            };
            Array.Copy(report, 3, ext.payload, 0, report.Length - 3);
            return new TaldalixMessage().GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.V2_EXTENSION, ext, sysid, compid);
        }
    }
}
