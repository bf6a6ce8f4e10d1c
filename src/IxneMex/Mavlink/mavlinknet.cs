/*
 * Converts telemetry, parameter and sensor payloads between typed objects and fixed-layout byte
 * blocks, mostly in matched Serialize and Deserialize pairs. Each serializer casts its object
 * argument to one message type and streams the fields through a BinaryWriter in a fixed order,
 * which produces little-endian values with no padding. Each deserializer copies the incoming span
 * into an array and reads every field back at a hard-coded offset. Only hand-kept agreement ties a
 * writer's field order and widths to its reader's offsets, so changing a field in one method means
 * changing its partner. A span shorter than a layout makes the reader throw instead of returning a
 * partial object, and bytes past the layout are ignored.
 */
using System;
using System.IO;
using System.Linq;

namespace IxneMex.Mavlink
{
    ///<summary>
    ///MAVLink is a message marshalling and transport protocol intended as a layer in a communication system for
    ///small unmanned vehicles, such as unmanned air vehicles. 
    ///</summary>
    public partial class MAVLink
    {
        /// <summary>
        /// Reads a 74-byte beacon block. The 64-bit sequence and timestamp sit at 0 and 8, 32-bit
        /// fields fill 16 to 39, a float sits at 40, and three 16-bit fields fill 44 to 49. Single
        /// bytes and a 16-byte hash fill 50 to 73. A span shorter than 74 bytes throws at the first
        /// read that runs past its end.
        /// </summary>
        public static mavlink_taldalix_state_beacon_t Deserialize_taldalix_state_beacon(ReadOnlySpan<byte> spanBuf)
        {
            // Copying the span once lets the byte[] overloads of BitConverter be used, and the
            // returned object shares no memory with the caller's buffer.
            byte[] buf = spanBuf.ToArray();
            // Enum fields are cast straight from the raw byte with no range check, so a value the
            // enum does not define is kept as it is. transmit_interface is read through sbyte, the
            // same signed view the weatherpak writer uses when it emits that field.
            return new mavlink_taldalix_state_beacon_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                interval_cell = BitConverter.ToInt32(buf, 20),
                interval_sat = BitConverter.ToInt32(buf, 24),
                latitude = BitConverter.ToInt32(buf, 28),
                longitude = BitConverter.ToInt32(buf, 32),
                altitude_amsl = BitConverter.ToInt32(buf, 36),
                groundspeed = BitConverter.ToSingle(buf, 40),
                heading = BitConverter.ToInt16(buf, 44),
                voltage_battery = BitConverter.ToUInt16(buf, 46),
                system_temperature = BitConverter.ToInt16(buf, 48),
                system_type = (MAV_TYPE)buf[50],
                subscription = buf[51],
                param_hash = spanBuf.Slice(52, 16).ToArray(),
                transmit_interface = (COMM_INTERFACE)(sbyte)buf[68],
                los_rssi = (sbyte)buf[69],
                cellular_rssi = (sbyte)buf[70],
                satellite_rssi = (sbyte)buf[71],
                gps_state = (GPS_STATE)buf[72],
                battery_remaining = (sbyte)buf[73],
            };
        }
        /// <summary>
        /// Writes a weatherpak state report in the same field order that
        /// Deserialize_taldalix_state_weatherpak reads. Reordering or retyping any Write call here
        /// moves every later offset in the reader.
        /// </summary>
        public static byte[] Serialize_taldalix_state_weatherpak(object o)
        {
            // The cast throws InvalidCastException when o holds another message type, and a null o
            // ends in NullReferenceException. Callers must route each object to its own
            // serializer.
            var d = (mavlink_taldalix_state_weatherpak_t)o;
            // Each Write moves the stream position forward by exactly the field's size. The using
            // blocks dispose the writer and the stream only after ToArray has taken its copy.
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                // The reader expects state_sequence and time_usec as 8-byte values at 0 and 8 and
                // command_sequence at 16, so these three must stay 64, 64 and 32 bits wide.
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                // estimated_run_time fills bytes 20 to 23. Compared with the beacon layout, this
                // extra 4-byte field is why interval_cell sits at 24 here and at 20 there.
                binaryWriter.Write(d.estimated_run_time);
                binaryWriter.Write(d.interval_cell);
                binaryWriter.Write(d.interval_sat);
                binaryWriter.Write(d.latitude);
                binaryWriter.Write(d.longitude);
                binaryWriter.Write(d.altitude_amsl);
                binaryWriter.Write(d.h_acc);
                binaryWriter.Write(d.v_acc);
                binaryWriter.Write(d.serial_number);
                // The six floats from wind_speed to relative_humidity fill bytes 56 to 79 as IEEE
                // single-precision values, which the reader decodes with ToSingle.
                binaryWriter.Write(d.wind_speed);
                binaryWriter.Write(d.wind_direction);
                binaryWriter.Write(d.wind_std_dev);
                binaryWriter.Write(d.magnet_heading);
                binaryWriter.Write(d.press_abs);
                binaryWriter.Write(d.relative_humidity);
                binaryWriter.Write(d.voltage_battery);
                // The reader takes bytes 82 to 85 for system_temperature, because temperature
                // follows at 86. This call must therefore emit exactly four bytes, and parse_array
                // receives the same 4 and 2 arguments.
                binaryWriter.Write(serialize_array(d.system_temperature, 4, 2));
                binaryWriter.Write(d.temperature);
                // Narrows the enum to one byte at offset 88. If the enum's underlying type is
                // wider, values above 255 lose their upper bits here.
                binaryWriter.Write((byte)d.system_type);
                binaryWriter.Write(d.subscription);
                // param_hash must occupy exactly 16 bytes, 90 to 105, because the reader slices a
                // fixed 16 and takes transmit_interface from 106.
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                // The interface is written as a signed byte at 106, and the reader restores it
                // with (COMM_INTERFACE)(sbyte), so both sides use the same signed view.
                binaryWriter.Write((sbyte)d.transmit_interface);
                binaryWriter.Write(d.los_rssi);
                binaryWriter.Write(d.cellular_rssi);
                binaryWriter.Write(d.satellite_rssi);
                // gps_fix_type is narrowed to one byte at 110, where the reader casts it straight
                // back to GPS_FIX_TYPE.
                binaryWriter.Write((byte)d.gps_fix_type);
                binaryWriter.Write(d.gps_satellites_visible);
                binaryWriter.Write(d.battery_remaining);
                // system_mode is the final byte, at 113.
                binaryWriter.Write(d.system_mode);
                memoryStream.Flush();
                // ToArray copies only the bytes written, offsets 0 to 113.
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 114-byte layout written by Serialize_taldalix_state_weatherpak. A shorter span
        /// throws at the first read past its end, and extra trailing bytes are ignored.
        /// </summary>
        public static mavlink_taldalix_state_weatherpak_t Deserialize_taldalix_state_weatherpak(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            // The offsets follow the writer's sizes. Fields of 8, 4 and 4 bytes fill 0 to 79.
            // voltage_battery takes 80 to 81, the system_temperature block takes 82 to 85 and
            // temperature takes 86 to 87. Single bytes run from 88, except param_hash, which spans
            // 90 to 105.
            return new mavlink_taldalix_state_weatherpak_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                estimated_run_time = BitConverter.ToUInt32(buf, 20),
                interval_cell = BitConverter.ToInt32(buf, 24),
                interval_sat = BitConverter.ToInt32(buf, 28),
                latitude = BitConverter.ToInt32(buf, 32),
                longitude = BitConverter.ToInt32(buf, 36),
                altitude_amsl = BitConverter.ToInt32(buf, 40),
                h_acc = BitConverter.ToUInt32(buf, 44),
                v_acc = BitConverter.ToUInt32(buf, 48),
                serial_number = BitConverter.ToUInt32(buf, 52),
                wind_speed = BitConverter.ToSingle(buf, 56),
                wind_direction = BitConverter.ToSingle(buf, 60),
                wind_std_dev = BitConverter.ToSingle(buf, 64),
                magnet_heading = BitConverter.ToSingle(buf, 68),
                press_abs = BitConverter.ToSingle(buf, 72),
                relative_humidity = BitConverter.ToSingle(buf, 76),
                voltage_battery = BitConverter.ToUInt16(buf, 80),
                system_temperature = parse_array<System.Int16>(buf, 82, 4, 2),
                temperature = BitConverter.ToInt16(buf, 86),
                system_type = (MAV_TYPE)buf[88],
                subscription = buf[89],
                param_hash = spanBuf.Slice(90, 16).ToArray(),
                transmit_interface = (COMM_INTERFACE)(sbyte)buf[106],
                los_rssi = (sbyte)buf[107],
                cellular_rssi = (sbyte)buf[108],
                satellite_rssi = (sbyte)buf[109],
                gps_fix_type = (GPS_FIX_TYPE)buf[110],
                gps_satellites_visible = buf[111],
                battery_remaining = (sbyte)buf[112],
                system_mode = buf[113],
            };
        }
        /// <summary>
        /// Writes the compact frame as 80 bytes: system_type at 0, a 15-byte IMEI block at 1 to 15
        /// and a 64-byte payload at 16 to 79. The reader slices exactly 15 and 64 bytes, so each
        /// serialize_array call here must produce those lengths.
        /// </summary>
        public static byte[] Serialize_taldalix_state_frnd_compact(object o)
        {
            var d = (mavlink_taldalix_state_frnd_compact_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                // Narrows the enum to the single byte at offset 0 that the reader casts back to
                // MAV_TYPE.
                binaryWriter.Write((byte)d.system_type);
                binaryWriter.Write(serialize_array(d.IMEI, 15, 1));
                binaryWriter.Write(serialize_array(d.payload, 64, 1));
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 80-byte compact layout. IMEI and payload are copied out of the span as new
        /// arrays, so they stay valid after the caller reuses its buffer.
        /// </summary>
        public static mavlink_taldalix_state_frnd_compact_t Deserialize_taldalix_state_frnd_compact(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_state_frnd_compact_t()
            {
                system_type = (MAV_TYPE)buf[0],
                IMEI = spanBuf.Slice(1, 15).ToArray(),
                payload = spanBuf.Slice(16, 64).ToArray(),
            };
        }
        /// <summary>
        /// Writes copter parameters as 4-byte fields, then 2-byte fields, then single bytes, for 50
        /// bytes in all. The order must match the offsets in Deserialize_taldalix_param_copter.
        /// </summary>
        public static byte[] Serialize_taldalix_param_copter(object o)
        {
            // Same cast rule as the other writers: an object of another message type throws
            // InvalidCastException.
            var d = (mavlink_taldalix_param_copter_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                // The six 4-byte fields fill 0 to 23. The reader treats command_sequence and
                // tether_length_max as unsigned and the four rally coordinates as signed.
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.tether_length_max);
                binaryWriter.Write(d.rally_point_1_latitude);
                binaryWriter.Write(d.rally_point_1_longitude);
                binaryWriter.Write(d.rally_point_2_latitude);
                binaryWriter.Write(d.rally_point_2_longitude);
                // Nine 2-byte fields, from wp_radius to rally_point_2_ahl, occupy 24 to 41. Only
                // the two rally heights are read back signed.
                binaryWriter.Write(d.wp_radius);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.fence_alt_max);
                binaryWriter.Write(d.fence_radius);
                binaryWriter.Write(d.rtl_alt);
                binaryWriter.Write(d.wpnav_speed);
                binaryWriter.Write(d.fs_rangefinder_alt);
                binaryWriter.Write(d.rally_point_1_ahl);
                binaryWriter.Write(d.rally_point_2_ahl);
                // Eight single bytes follow at 42 to 49. Inserting any wider field above
                // target_system would shift all eight.
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.fence_enable);
                binaryWriter.Write(d.fs_thr_enable);
                binaryWriter.Write(d.fs_ekf_action);
                binaryWriter.Write(d.fs_rangefinder);
                binaryWriter.Write(d.batt_num_cells);
                binaryWriter.Write(d.mavlink_enable);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 50-byte copter layout. The byte group starts at 42, two bytes earlier than in
        /// the plane layout, because copter has no vtol_transition_alt.
        /// </summary>
        public static mavlink_taldalix_param_copter_t Deserialize_taldalix_param_copter(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_copter_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                tether_length_max = BitConverter.ToUInt32(buf, 4),
                rally_point_1_latitude = BitConverter.ToInt32(buf, 8),
                rally_point_1_longitude = BitConverter.ToInt32(buf, 12),
                rally_point_2_latitude = BitConverter.ToInt32(buf, 16),
                rally_point_2_longitude = BitConverter.ToInt32(buf, 20),
                wp_radius = BitConverter.ToUInt16(buf, 24),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 26),
                fence_alt_max = BitConverter.ToUInt16(buf, 28),
                fence_radius = BitConverter.ToUInt16(buf, 30),
                rtl_alt = BitConverter.ToUInt16(buf, 32),
                wpnav_speed = BitConverter.ToUInt16(buf, 34),
                fs_rangefinder_alt = BitConverter.ToUInt16(buf, 36),
                rally_point_1_ahl = BitConverter.ToInt16(buf, 38),
                rally_point_2_ahl = BitConverter.ToInt16(buf, 40),
                target_system = buf[42],
                fs_batt_enable = buf[43],
                fence_enable = buf[44],
                fs_thr_enable = buf[45],
                fs_ekf_action = buf[46],
                fs_rangefinder = buf[47],
                batt_num_cells = buf[48],
                mavlink_enable = buf[49],
            };
        }
        /// <summary>
        /// Rover parameters take 39 bytes. They leave out tether_length_max, fence_alt_max,
        /// rtl_alt, fs_rangefinder_alt and fs_rangefinder. The field names match the copter message
        /// but the offsets do not: wp_radius sits at 20 here and at 24 there, so neither message's
        /// bytes can be read with the other's reader.
        /// </summary>
        public static byte[] Serialize_taldalix_param_rover(object o)
        {
            var d = (mavlink_taldalix_param_rover_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                // Five 4-byte fields fill 0 to 19, six 2-byte fields fill 20 to 31 and seven
                // single bytes fill 32 to 38.
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.rally_point_1_latitude);
                binaryWriter.Write(d.rally_point_1_longitude);
                binaryWriter.Write(d.rally_point_2_latitude);
                binaryWriter.Write(d.rally_point_2_longitude);
                binaryWriter.Write(d.wp_radius);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.fence_radius);
                binaryWriter.Write(d.wpnav_speed);
                binaryWriter.Write(d.rally_point_1_ahl);
                binaryWriter.Write(d.rally_point_2_ahl);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.fence_enable);
                binaryWriter.Write(d.fs_thr_enable);
                binaryWriter.Write(d.fs_ekf_action);
                binaryWriter.Write(d.batt_num_cells);
                binaryWriter.Write(d.mavlink_enable);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 39-byte rover layout. mavlink_enable at 38 is the last byte read, so a 38-byte
        /// span throws there.
        /// </summary>
        public static mavlink_taldalix_param_rover_t Deserialize_taldalix_param_rover(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_rover_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                rally_point_1_latitude = BitConverter.ToInt32(buf, 4),
                rally_point_1_longitude = BitConverter.ToInt32(buf, 8),
                rally_point_2_latitude = BitConverter.ToInt32(buf, 12),
                rally_point_2_longitude = BitConverter.ToInt32(buf, 16),
                wp_radius = BitConverter.ToUInt16(buf, 20),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 22),
                fence_radius = BitConverter.ToUInt16(buf, 24),
                wpnav_speed = BitConverter.ToUInt16(buf, 26),
                rally_point_1_ahl = BitConverter.ToInt16(buf, 28),
                rally_point_2_ahl = BitConverter.ToInt16(buf, 30),
                target_system = buf[32],
                fs_batt_enable = buf[33],
                fence_enable = buf[34],
                fs_thr_enable = buf[35],
                fs_ekf_action = buf[36],
                batt_num_cells = buf[37],
                mavlink_enable = buf[38],
            };
        }
        /// <summary>
        /// Plane parameters repeat the copter order and add vtol_transition_alt after
        /// rally_point_2_ahl, giving 52 bytes. 4-byte fields fill 0 to 23, ten 2-byte fields fill
        /// 24 to 43 and eight single bytes fill 44 to 51.
        /// </summary>
        public static byte[] Serialize_taldalix_param_plane(object o)
        {
            var d = (mavlink_taldalix_param_plane_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.tether_length_max);
                binaryWriter.Write(d.rally_point_1_latitude);
                binaryWriter.Write(d.rally_point_1_longitude);
                binaryWriter.Write(d.rally_point_2_latitude);
                binaryWriter.Write(d.rally_point_2_longitude);
                binaryWriter.Write(d.wp_radius);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.fence_alt_max);
                binaryWriter.Write(d.fence_radius);
                binaryWriter.Write(d.rtl_alt);
                binaryWriter.Write(d.wpnav_speed);
                binaryWriter.Write(d.fs_rangefinder_alt);
                binaryWriter.Write(d.rally_point_1_ahl);
                binaryWriter.Write(d.rally_point_2_ahl);
                // vtol_transition_alt is written at 42 to 43, between the 2-byte and 1-byte
                // groups. The reader takes it from 42 and starts target_system at 44.
                binaryWriter.Write(d.vtol_transition_alt);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.fence_enable);
                binaryWriter.Write(d.fs_thr_enable);
                binaryWriter.Write(d.fs_ekf_action);
                binaryWriter.Write(d.fs_rangefinder);
                binaryWriter.Write(d.batt_num_cells);
                binaryWriter.Write(d.mavlink_enable);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 52-byte plane layout. Compared with the copter reader, every single-byte field
        /// is read two positions later.
        /// </summary>
        public static mavlink_taldalix_param_plane_t Deserialize_taldalix_param_plane(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_plane_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                tether_length_max = BitConverter.ToUInt32(buf, 4),
                rally_point_1_latitude = BitConverter.ToInt32(buf, 8),
                rally_point_1_longitude = BitConverter.ToInt32(buf, 12),
                rally_point_2_latitude = BitConverter.ToInt32(buf, 16),
                rally_point_2_longitude = BitConverter.ToInt32(buf, 20),
                wp_radius = BitConverter.ToUInt16(buf, 24),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 26),
                fence_alt_max = BitConverter.ToUInt16(buf, 28),
                fence_radius = BitConverter.ToUInt16(buf, 30),
                rtl_alt = BitConverter.ToUInt16(buf, 32),
                wpnav_speed = BitConverter.ToUInt16(buf, 34),
                fs_rangefinder_alt = BitConverter.ToUInt16(buf, 36),
                rally_point_1_ahl = BitConverter.ToInt16(buf, 38),
                rally_point_2_ahl = BitConverter.ToInt16(buf, 40),
                vtol_transition_alt = BitConverter.ToUInt16(buf, 42),
                target_system = buf[44],
                fs_batt_enable = buf[45],
                fence_enable = buf[46],
                fs_thr_enable = buf[47],
                fs_ekf_action = buf[48],
                fs_rangefinder = buf[49],
                batt_num_cells = buf[50],
                mavlink_enable = buf[51],
            };
        }
        /// <summary>
        /// Relay parameters form a 9-byte block: command_sequence at 0, fs_batt_voltage at 4 and
        /// three single bytes at 6, 7 and 8.
        /// </summary>
        public static byte[] Serialize_taldalix_param_relay(object o)
        {
            var d = (mavlink_taldalix_param_relay_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.batt_num_cells);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 9-byte relay block. The beacon and weatherpak parameter readers use the same
        /// offsets and types, so the payload bytes alone do not tell these three messages apart.
        /// </summary>
        public static mavlink_taldalix_param_relay_t Deserialize_taldalix_param_relay(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_relay_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 4),
                target_system = buf[6],
                fs_batt_enable = buf[7],
                batt_num_cells = buf[8],
            };
        }
        /// <summary>
        /// Writes the same five fields in the same order as the relay writer. Its reader expects
        /// the same 9-byte layout.
        /// </summary>
        public static byte[] Serialize_taldalix_param_beacon(object o)
        {
            var d = (mavlink_taldalix_param_beacon_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.batt_num_cells);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads offsets 0, 4, 6, 7 and 8, the same offsets the relay reader uses.
        /// </summary>
        public static mavlink_taldalix_param_beacon_t Deserialize_taldalix_param_beacon(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_beacon_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 4),
                target_system = buf[6],
                fs_batt_enable = buf[7],
                batt_num_cells = buf[8],
            };
        }
        /// <summary>
        /// Writes the weatherpak parameter block in the relay order. Nothing in these five fields
        /// names the message type, so the caller must choose the matching reader.
        /// </summary>
        public static byte[] Serialize_taldalix_param_weatherpak(object o)
        {
            var d = (mavlink_taldalix_param_weatherpak_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.fs_batt_voltage);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.fs_batt_enable);
                binaryWriter.Write(d.batt_num_cells);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the same 9-byte layout as the relay and beacon parameter readers.
        /// </summary>
        public static mavlink_taldalix_param_weatherpak_t Deserialize_taldalix_param_weatherpak(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_weatherpak_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                fs_batt_voltage = BitConverter.ToUInt16(buf, 4),
                target_system = buf[6],
                fs_batt_enable = buf[7],
                batt_num_cells = buf[8],
            };
        }
        /// <summary>
        /// Writes the priverio sensor parameters, 19 bytes in all: sequence, two target bytes, a
        /// 12-byte serial number, then camera_index at offset 18.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_priverio(object o)
        {
            // A null o ends in NullReferenceException, and an object of another message type
            // throws InvalidCastException.
            var d = (mavlink_taldalix_param_sensor_priverio_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.target_component);
                // The reader slices exactly 12 bytes at 6 to 17 and takes camera_index from 18, so
                // this block must be 12 bytes long.
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                binaryWriter.Write(d.camera_index);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 19-byte priverio layout.
        /// </summary>
        public static mavlink_taldalix_param_sensor_priverio_t Deserialize_taldalix_param_sensor_priverio(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            // Shares offsets 0 to 17 with the camera, gripper and issms readers. Only the byte at
            // 18 belongs to priverio alone.
            return new mavlink_taldalix_param_sensor_priverio_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                target_system = buf[4],
                target_component = buf[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
                camera_index = buf[18],
            };
        }
        /// <summary>
        /// Writes camera sensor parameters. These use the same 18-byte header as priverio, followed by
        /// two signed flags and image_dist, for 21 bytes in all.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_camera(object o)
        {
            var d = (mavlink_taldalix_param_sensor_camera_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.target_component);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                // auto_acquire and auto_upload go out as signed bytes at 18 and 19, which the
                // reader restores with (sbyte) casts. image_dist is the unsigned byte at 20.
                binaryWriter.Write(d.auto_acquire);
                binaryWriter.Write(d.auto_upload);
                binaryWriter.Write(d.image_dist);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 21-byte camera layout. A byte of 0xFF at offset 18 comes back as an
        /// auto_acquire of -1, not 255.
        /// </summary>
        public static mavlink_taldalix_param_sensor_camera_t Deserialize_taldalix_param_sensor_camera(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_sensor_camera_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                target_system = buf[4],
                target_component = buf[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
                auto_acquire = (sbyte)buf[18],
                auto_upload = (sbyte)buf[19],
                image_dist = buf[20],
            };
        }
        /// <summary>
        /// Gripper parameters hold only the 18-byte header: the sequence at 0, target bytes at 4
        /// and 5, and a 12-byte serial number at 6 to 17.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_gripper(object o)
        {
            var d = (mavlink_taldalix_param_sensor_gripper_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.target_component);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 18-byte header. A priverio or camera block passed here would also parse, with
        /// its trailing bytes ignored.
        /// </summary>
        public static mavlink_taldalix_param_sensor_gripper_t Deserialize_taldalix_param_sensor_gripper(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_sensor_gripper_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                target_system = buf[4],
                target_component = buf[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }
        /// <summary>
        /// Uses the same fields, order and reader offsets as the gripper message, an 18-byte header
        /// with nothing after it.
        /// </summary>
        public static byte[] Serialize_taldalix_param_sensor_issms(object o)
        {
            var d = (mavlink_taldalix_param_sensor_issms_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.target_system);
                binaryWriter.Write(d.target_component);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the shared 18-byte header. A span shorter than 18 bytes throws at the first read
        /// past its end.
        /// </summary>
        public static mavlink_taldalix_param_sensor_issms_t Deserialize_taldalix_param_sensor_issms(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_param_sensor_issms_t()
            {
                command_sequence = BitConverter.ToUInt32(buf, 0),
                target_system = buf[4],
                target_component = buf[5],
                serial_num = spanBuf.Slice(6, 12).ToArray(),
            };
        }
        /// <summary>
        /// Battery sensor block, 68 bytes. A 20-byte header of state_sequence, time_usec and
        /// command_sequence comes first. Two 4-byte values sit at 20 and 24 and three 2-byte
        /// readings fill 28 to 33. The 12-byte serial starts at 34, flags and cycle_count take 46
        /// and 47, and the 16-byte param_hash starts at 48. Four single bytes fill 64 to 67.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_battery(object o)
        {
            var d = (mavlink_taldalix_sensor_battery_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.current_consumed);
                binaryWriter.Write(d.ttg);
                binaryWriter.Write(d.temp);
                binaryWriter.Write(d.voltage);
                binaryWriter.Write(d.current);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                // flags is narrowed to a single byte at 46. The reader casts it back to
                // TALDALIX_SENSOR_FLAG without checking which bits are set.
                binaryWriter.Write((byte)d.flags);
                binaryWriter.Write(d.cycle_count);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                // soc, error, alarm and alarm_reason close the block at 64 to 67. The reader
                // treats only error as signed.
                binaryWriter.Write(d.soc);
                binaryWriter.Write(d.error);
                binaryWriter.Write(d.alarm);
                binaryWriter.Write(d.alarm_reason);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 68-byte battery layout. temp and current come back signed and voltage
        /// unsigned, from offsets 28, 32 and 30.
        /// </summary>
        public static mavlink_taldalix_sensor_battery_t Deserialize_taldalix_sensor_battery(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_sensor_battery_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                current_consumed = BitConverter.ToInt32(buf, 20),
                ttg = BitConverter.ToInt32(buf, 24),
                temp = BitConverter.ToInt16(buf, 28),
                voltage = BitConverter.ToUInt16(buf, 30),
                current = BitConverter.ToInt16(buf, 32),
                serial_num = spanBuf.Slice(34, 12).ToArray(),
                flags = (TALDALIX_SENSOR_FLAG)buf[46],
                cycle_count = buf[47],
                param_hash = spanBuf.Slice(48, 16).ToArray(),
                soc = buf[64],
                error = (sbyte)buf[65],
                alarm = buf[66],
                alarm_reason = buf[67],
            };
        }
        /// <summary>
        /// Flow sensor block, 54 bytes: the 20-byte header, actual at 20, then the serial, flags,
        /// cycle_count and param_hash tail at 24 to 53.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_flow(object o)
        {
            var d = (mavlink_taldalix_sensor_flow_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                // actual is the only reading. The reader takes it as a signed 32-bit value from
                // 20, which puts serial_num at 24.
                binaryWriter.Write(d.actual);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                binaryWriter.Write((byte)d.flags);
                binaryWriter.Write(d.cycle_count);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 54-byte flow layout. The 30-byte tail of serial, flags, count and hash matches
        /// the tail in the switch and AC current readers, shifted by the readings that come before
        /// it.
        /// </summary>
        public static mavlink_taldalix_sensor_flow_t Deserialize_taldalix_sensor_flow(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_sensor_flow_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                actual = BitConverter.ToInt32(buf, 20),
                serial_num = spanBuf.Slice(24, 12).ToArray(),
                flags = (TALDALIX_SENSOR_FLAG)buf[36],
                cycle_count = buf[37],
                param_hash = spanBuf.Slice(38, 16).ToArray(),
            };
        }
        /// <summary>
        /// Switch sensor block, 51 bytes. No reading follows the 20-byte header, so serial_num
        /// starts at 20, and the single status byte comes after the hash at 50.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_switch(object o)
        {
            var d = (mavlink_taldalix_sensor_switch_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                binaryWriter.Write((byte)d.flags);
                binaryWriter.Write(d.cycle_count);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                binaryWriter.Write(d.status);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 51-byte switch layout. status at 50 is the last byte read.
        /// </summary>
        public static mavlink_taldalix_sensor_switch_t Deserialize_taldalix_sensor_switch(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_sensor_switch_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                serial_num = spanBuf.Slice(20, 12).ToArray(),
                flags = (TALDALIX_SENSOR_FLAG)buf[32],
                cycle_count = buf[33],
                param_hash = spanBuf.Slice(34, 16).ToArray(),
                status = buf[50],
            };
        }
        /// <summary>
        /// AC current block, 59 bytes: the header, a signed current at 20, an unsigned voltage at
        /// 24, the 30-byte tail at 28 to 57 and status at 58.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_ac_current(object o)
        {
            var d = (mavlink_taldalix_sensor_ac_current_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                // With two 4-byte readings before the tail, serial_num lands at 28. It lands at 24
                // in the flow layout, which has one reading, and at 20 in the switch layout, which
                // has none.
                binaryWriter.Write(d.current);
                binaryWriter.Write(d.voltage);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                binaryWriter.Write((byte)d.flags);
                binaryWriter.Write(d.cycle_count);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                binaryWriter.Write(d.status);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Reads the 59-byte AC layout. status comes from 58.
        /// </summary>
        public static mavlink_taldalix_sensor_ac_current_t Deserialize_taldalix_sensor_ac_current(ReadOnlySpan<byte> spanBuf)
        {
            byte[] buf = spanBuf.ToArray();
            return new mavlink_taldalix_sensor_ac_current_t()
            {
                state_sequence = BitConverter.ToInt64(buf, 0),
                time_usec = BitConverter.ToUInt64(buf, 8),
                command_sequence = BitConverter.ToUInt32(buf, 16),
                current = BitConverter.ToInt32(buf, 20),
                voltage = BitConverter.ToUInt32(buf, 24),
                serial_num = spanBuf.Slice(28, 12).ToArray(),
                flags = (TALDALIX_SENSOR_FLAG)buf[40],
                cycle_count = buf[41],
                param_hash = spanBuf.Slice(42, 16).ToArray(),
                status = buf[58],
            };
        }
        /// <summary>
        /// Writes the DC current fields in the same order as the AC current writer: the 20-byte
        /// header, then current, voltage, serial_num, flags, cycle_count, param_hash and status.
        /// </summary>
        public static byte[] Serialize_taldalix_sensor_dc_current(object o)
        {
            var d = (mavlink_taldalix_sensor_dc_current_t)o;
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(d.state_sequence);
                binaryWriter.Write(d.time_usec);
                binaryWriter.Write(d.command_sequence);
                binaryWriter.Write(d.current);
                binaryWriter.Write(d.voltage);
                binaryWriter.Write(serialize_array(d.serial_num, 12, 1));
                binaryWriter.Write((byte)d.flags);
                binaryWriter.Write(d.cycle_count);
                binaryWriter.Write(serialize_array(d.param_hash, 16, 1));
                // status is written last, so its offset depends on the widths of every field
                // before it.
                binaryWriter.Write(d.status);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
    }
}
