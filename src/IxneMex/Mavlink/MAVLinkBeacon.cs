using System;
using System.IO;

namespace IxneMex.Mavlink
{
    public partial class MAVLink
    {
        /// <summary>
        /// Writes a beacon state report in the 74-byte layout that
        /// Deserialize_taldalix_state_beacon reads, with param_hash as 16 bytes at offset 52.
        /// </summary>
        public static byte[] Serialize_taldalix_state_beacon(object o)
        {
            var d = (mavlink_taldalix_state_beacon_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.interval_cell);
                binaryWriter.Write(d.interval_sat);
                binaryWriter.Write(d.latitude);
                binaryWriter.Write(d.longitude);
                binaryWriter.Write(d.altitude_amsl);
                binaryWriter.Write(d.groundspeed);
                binaryWriter.Write(d.heading);
                binaryWriter.Write(d.voltage_battery);
                binaryWriter.Write(d.system_temperature);
                binaryWriter.Write((byte)d.system_type);
                binaryWriter.Write(d.subscription);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                binaryWriter.Write((sbyte)d.transmit_interface);
                binaryWriter.Write(d.los_rssi);
                binaryWriter.Write(d.cellular_rssi);
                binaryWriter.Write(d.satellite_rssi);
                binaryWriter.Write((byte)d.gps_state);
                binaryWriter.Write(d.battery_remaining);
                return memoryStream.ToArray();
            }
        }
    }
}
