/*
 * Holds the message table that maps each MAVLink message id to its name, CRC_EXTRA, payload
 * lengths, record type and a pair of converters, together with the reflection marshaling and x25
 * checksum routines the table relies on. The table is built during static initialization:
 * standard() and taldalix() get lengths by summing each record's field layout, taldalix() also
 * computes CRC_EXTRA from the record's fields, and a dictionary then indexes the entries by id.
 * The frame builder and the stream parser look entries up through get_message_info and convert
 * payloads through the entry's delegates. They compute or check the frame checksum with
 * crc_calculate, then add the entry's CRC_EXTRA with crc_accumulate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace IxneMex.Mavlink
{
    public partial class MAVLink
    {
        /// <summary>
        /// Receives a payload buffer and returns a boxed message record; the parser always passes
        /// exactly the entry's length, zero-filled or cut from the frame.
        /// </summary>
        public delegate object DeserializeDelegate(ReadOnlySpan<byte> spanBuf);
        /// <summary>
        /// Turns a message record into payload bytes; the frame builder cuts the result to the
        /// entry's length, so a longer result still frames.
        /// </summary>
        public delegate byte[] SerializeDelegate(object o);

        /// <summary>
        /// Start byte of a MAVLink 2 frame; the parser skips any byte that is neither this nor the
        /// MAVLink 1 start byte.
        /// </summary>
        public const byte MAVLINK_STX = 0xFD;
        /// <summary>
        /// MAVLink 1 start byte; frames it opens carry a one-byte message id and no flags byte.
        /// </summary>
        public const byte MAVLINK_STX_MAVLINK1 = 0xFE;
        /// <summary>
        /// Header bytes after the start byte in MAVLink 2: length, incompatibility flags,
        /// compatibility flags, sequence, system id, component id and a three-byte message id;
        /// callers add 1 for the start byte itself.
        /// </summary>
        public const int MAVLINK_CORE_HEADER_LEN = 9;
        /// <summary>
        /// MAVLink 1 header after the start byte: length, sequence, system id, component id and a
        /// one-byte message id.
        /// </summary>
        public const int MAVLINK_CORE_HEADER_MAVLINK1_LEN = 5;
        /// <summary>
        /// The checksum follows the payload, low byte first.
        /// </summary>
        public const int MAVLINK_NUM_CHECKSUM_BYTES = 2;
        /// <summary>
        /// Follows the checksum only when the signed bit is set in the incompatibility flags; the
        /// parser counts it into the frame length but never reads it.
        /// </summary>
        public const int MAVLINK_SIGNATURE_BLOCK_LEN = 13;
        /// <summary>
        /// Bit in the incompatibility flags byte at frame offset 2; the parser treats a start byte
        /// whose flags have any other bit set as noise.
        /// </summary>
        public const byte MAVLINK_IFLAG_SIGNED = 0x01;

        /// <summary>
        /// One entry per message class. Standard messages carry the CRC_EXTRA and lengths of the
        /// MAVLink definition (minlength is the base, length includes the extensions). Taldalix
        /// messages with a Serialize_x/Deserialize_x pair keep that pair and its byte layout (so
        /// serial_num travels as 12 bytes and param_hash as 16); the others, and every standard
        /// message, marshal field by field in declaration order.
        /// </summary>
        public static readonly message_info[] MAVLINK_MESSAGE_INFOS = new message_info[]
        {
            standard(MAVLINK_MSG_ID.HEARTBEAT, 50, 9, typeof(mavlink_heartbeat_t)),
            standard(MAVLINK_MSG_ID.SYS_STATUS, 124, 31, typeof(mavlink_sys_status_t)),
            standard(MAVLINK_MSG_ID.SYSTEM_TIME, 137, 12, typeof(mavlink_system_time_t)),
            standard(MAVLINK_MSG_ID.PING, 237, 14, typeof(mavlink_ping_t)),
            standard(MAVLINK_MSG_ID.CHANGE_OPERATOR_CONTROL, 217, 28, typeof(mavlink_change_operator_control_t)),
            standard(MAVLINK_MSG_ID.CHANGE_OPERATOR_CONTROL_ACK, 104, 3, typeof(mavlink_change_operator_control_ack_t)),
            standard(MAVLINK_MSG_ID.AUTH_KEY, 119, 32, typeof(mavlink_auth_key_t)),
            standard(MAVLINK_MSG_ID.SET_MODE, 89, 6, typeof(mavlink_set_mode_t)),
            standard(MAVLINK_MSG_ID.PARAM_REQUEST_READ, 214, 20, typeof(mavlink_param_request_read_t)),
            standard(MAVLINK_MSG_ID.PARAM_REQUEST_LIST, 159, 2, typeof(mavlink_param_request_list_t)),
            standard(MAVLINK_MSG_ID.PARAM_VALUE, 220, 25, typeof(mavlink_param_value_t)),
            standard(MAVLINK_MSG_ID.PARAM_SET, 168, 23, typeof(mavlink_param_set_t)),
            standard(MAVLINK_MSG_ID.GPS_RAW_INT, 24, 30, typeof(mavlink_gps_raw_int_t)),
            standard(MAVLINK_MSG_ID.GPS_STATUS, 23, 101, typeof(mavlink_gps_status_t)),
            standard(MAVLINK_MSG_ID.SCALED_IMU, 170, 22, typeof(mavlink_scaled_imu_t)),
            standard(MAVLINK_MSG_ID.RAW_IMU, 144, 26, typeof(mavlink_raw_imu_t)),
            standard(MAVLINK_MSG_ID.RAW_PRESSURE, 67, 16, typeof(mavlink_raw_pressure_t)),
            standard(MAVLINK_MSG_ID.SCALED_PRESSURE, 115, 14, typeof(mavlink_scaled_pressure_t)),
            standard(MAVLINK_MSG_ID.ATTITUDE, 39, 28, typeof(mavlink_attitude_t)),
            standard(MAVLINK_MSG_ID.GLOBAL_POSITION_INT, 104, 28, typeof(mavlink_global_position_int_t)),
            standard(MAVLINK_MSG_ID.SERVO_OUTPUT_RAW, 222, 21, typeof(mavlink_servo_output_raw_t)),
            standard(MAVLINK_MSG_ID.MISSION_REQUEST, 230, 4, typeof(mavlink_mission_request_t)),
            standard(MAVLINK_MSG_ID.MISSION_REQUEST_LIST, 132, 2, typeof(mavlink_mission_request_list_t)),
            standard(MAVLINK_MSG_ID.MISSION_COUNT, 221, 4, typeof(mavlink_mission_count_t)),
            standard(MAVLINK_MSG_ID.MISSION_CLEAR_ALL, 232, 2, typeof(mavlink_mission_clear_all_t)),
            standard(MAVLINK_MSG_ID.MISSION_ITEM_REACHED, 11, 2, typeof(mavlink_mission_item_reached_t)),
            standard(MAVLINK_MSG_ID.MISSION_ACK, 153, 3, typeof(mavlink_mission_ack_t)),
            standard(MAVLINK_MSG_ID.MISSION_REQUEST_INT, 196, 4, typeof(mavlink_mission_request_int_t)),
            standard(MAVLINK_MSG_ID.MISSION_ITEM_INT, 38, 37, typeof(mavlink_mission_item_int_t)),
            standard(MAVLINK_MSG_ID.VFR_HUD, 20, 20, typeof(mavlink_vfr_hud_t)),
            standard(MAVLINK_MSG_ID.COMMAND_LONG, 152, 33, typeof(mavlink_command_long_t)),
            standard(MAVLINK_MSG_ID.COMMAND_ACK, 143, 3, typeof(mavlink_command_ack_t)),
            standard(MAVLINK_MSG_ID.BATTERY_STATUS, 154, 36, typeof(mavlink_battery_status_t)),
            standard(MAVLINK_MSG_ID.RANGEFINDER, 83, 8, typeof(mavlink_rangefinder_t)),
            standard(MAVLINK_MSG_ID.CAMERA_FEEDBACK, 52, 45, typeof(mavlink_camera_feedback_t)),
            standard(MAVLINK_MSG_ID.RPM, 207, 8, typeof(mavlink_rpm_t)),
            standard(MAVLINK_MSG_ID.HOME_POSITION, 104, 52, typeof(mavlink_home_position_t)),
            standard(MAVLINK_MSG_ID.V2_EXTENSION, 8, 254, typeof(mavlink_v2_extension_t)),
            standard(MAVLINK_MSG_ID.STATUSTEXT, 83, 51, typeof(mavlink_statustext_t)),
            standard(MAVLINK_MSG_ID.MOUNT_ORIENTATION, 26, 16, typeof(mavlink_mount_orientation_t)),
            standard(MAVLINK_MSG_ID.VIDEO_STREAM_INFORMATION, 109, 213, typeof(mavlink_video_stream_information_t)),

            taldalix(MAVLINK_MSG_ID.TALDALIX_COMMAND, typeof(mavlink_taldalix_command_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_COMM_GROUP_CONFIGURATION, typeof(mavlink_taldalix_comm_group_configuration_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_REQUEST_READ, typeof(mavlink_taldalix_param_request_read_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_MESSAGE, typeof(mavlink_taldalix_message_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_MISSION_TRANSFER, typeof(mavlink_taldalix_mission_transfer_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_COMM_REGISTRATION, typeof(mavlink_taldalix_comm_registration_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_COPTER, typeof(mavlink_taldalix_state_copter_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_ROVER, typeof(mavlink_taldalix_state_rover_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_PLANE, typeof(mavlink_taldalix_state_plane_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_RELAY, typeof(mavlink_taldalix_state_relay_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_BEACON, typeof(mavlink_taldalix_state_beacon_t), 74, Deserialize_taldalix_state_beacon),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_WEATHERPAK, typeof(mavlink_taldalix_state_weatherpak_t), 114, Deserialize_taldalix_state_weatherpak, Serialize_taldalix_state_weatherpak),
            taldalix(MAVLINK_MSG_ID.TALDALIX_STATE_FRND_COMPACT, typeof(mavlink_taldalix_state_frnd_compact_t), 80, Deserialize_taldalix_state_frnd_compact, Serialize_taldalix_state_frnd_compact),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_COPTER, typeof(mavlink_taldalix_param_copter_t), 50, Deserialize_taldalix_param_copter, Serialize_taldalix_param_copter),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_ROVER, typeof(mavlink_taldalix_param_rover_t), 39, Deserialize_taldalix_param_rover, Serialize_taldalix_param_rover),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_PLANE, typeof(mavlink_taldalix_param_plane_t), 52, Deserialize_taldalix_param_plane, Serialize_taldalix_param_plane),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_RELAY, typeof(mavlink_taldalix_param_relay_t), 9, Deserialize_taldalix_param_relay, Serialize_taldalix_param_relay),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_BEACON, typeof(mavlink_taldalix_param_beacon_t), 9, Deserialize_taldalix_param_beacon, Serialize_taldalix_param_beacon),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_WEATHERPAK, typeof(mavlink_taldalix_param_weatherpak_t), 9, Deserialize_taldalix_param_weatherpak, Serialize_taldalix_param_weatherpak),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_PRIVERIO, typeof(mavlink_taldalix_param_sensor_priverio_t), 19, Deserialize_taldalix_param_sensor_priverio, Serialize_taldalix_param_sensor_priverio),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERA, typeof(mavlink_taldalix_param_sensor_camera_t), 21, Deserialize_taldalix_param_sensor_camera, Serialize_taldalix_param_sensor_camera),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_GRIPPER, typeof(mavlink_taldalix_param_sensor_gripper_t), 18, Deserialize_taldalix_param_sensor_gripper, Serialize_taldalix_param_sensor_gripper),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_ISSMS, typeof(mavlink_taldalix_param_sensor_issms_t), 18, Deserialize_taldalix_param_sensor_issms, Serialize_taldalix_param_sensor_issms),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_BATTERY, typeof(mavlink_taldalix_sensor_battery_t), 68, Deserialize_taldalix_sensor_battery, Serialize_taldalix_sensor_battery),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_FLOW, typeof(mavlink_taldalix_sensor_flow_t), 54, Deserialize_taldalix_sensor_flow, Serialize_taldalix_sensor_flow),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_SWITCH, typeof(mavlink_taldalix_sensor_switch_t), 51, Deserialize_taldalix_sensor_switch, Serialize_taldalix_sensor_switch),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_AC_CURRENT, typeof(mavlink_taldalix_sensor_ac_current_t), 59, Deserialize_taldalix_sensor_ac_current, Serialize_taldalix_sensor_ac_current),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_DC_CURRENT, typeof(mavlink_taldalix_sensor_dc_current_t), 59, Deserialize_taldalix_sensor_dc_current, Serialize_taldalix_sensor_dc_current),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_WAES, typeof(mavlink_taldalix_sensor_waes_t), 96, Deserialize_taldalix_sensor_waes, Serialize_taldalix_sensor_waes),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERA, typeof(mavlink_taldalix_sensor_camera_t), 52, Deserialize_taldalix_sensor_camera, Serialize_taldalix_sensor_camera),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_PRIVERIO, typeof(mavlink_taldalix_sensor_priverio_t), 59, Deserialize_taldalix_sensor_priverio, Serialize_taldalix_sensor_priverio),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_GRIPPER, typeof(mavlink_taldalix_sensor_gripper_t), 51, Deserialize_taldalix_sensor_gripper, Serialize_taldalix_sensor_gripper),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_ISSMS, typeof(mavlink_taldalix_sensor_issms_t), 70, Deserialize_taldalix_sensor_issms, Serialize_taldalix_sensor_issms),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SWITCH, typeof(mavlink_taldalix_param_sensor_switch_t), 18, Deserialize_taldalix_param_sensor_switch, Serialize_taldalix_param_sensor_switch),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_FLOW, typeof(mavlink_taldalix_param_sensor_flow_t), 22, Deserialize_taldalix_param_sensor_flow, Serialize_taldalix_param_sensor_flow),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_BATTERY, typeof(mavlink_taldalix_param_sensor_battery_t), 18, Deserialize_taldalix_param_sensor_battery, Serialize_taldalix_param_sensor_battery),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_WAES, typeof(mavlink_taldalix_param_sensor_waes_t), 18, Deserialize_taldalix_param_sensor_waes, Serialize_taldalix_param_sensor_waes),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_AC_CURRENT, typeof(mavlink_taldalix_param_sensor_ac_current_t), 18, Deserialize_taldalix_param_sensor_ac_current, Serialize_taldalix_param_sensor_ac_current),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_DC_CURRENT, typeof(mavlink_taldalix_param_sensor_dc_current_t), 18, Deserialize_taldalix_param_sensor_dc_current, Serialize_taldalix_param_sensor_dc_current),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_RADEYE, typeof(mavlink_taldalix_sensor_radeye_t), 79, Deserialize_taldalix_sensor_radeye, Serialize_taldalix_sensor_radeye),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_RADEYE, typeof(mavlink_taldalix_param_sensor_radeye_t), 18, Deserialize_taldalix_param_sensor_radeye, Serialize_taldalix_param_sensor_radeye),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_KROMEK, typeof(mavlink_taldalix_sensor_kromek_t), 65, Deserialize_taldalix_sensor_kromek, Serialize_taldalix_sensor_kromek),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_KROMEK, typeof(mavlink_taldalix_param_sensor_kromek_t), 18, Deserialize_taldalix_param_sensor_kromek, Serialize_taldalix_param_sensor_kromek),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_TEMP, typeof(mavlink_taldalix_sensor_temp_t), 60, Deserialize_taldalix_sensor_temp, Serialize_taldalix_sensor_temp),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_TEMP, typeof(mavlink_taldalix_param_sensor_temp_t), 18, Deserialize_taldalix_param_sensor_temp, Serialize_taldalix_param_sensor_temp),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_GAMMATRACER, typeof(mavlink_taldalix_sensor_gammatracer_t), 54, Deserialize_taldalix_sensor_gammatracer, Serialize_taldalix_sensor_gammatracer),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERAGIMBAL, typeof(mavlink_taldalix_sensor_cameragimbal_t), 68, Deserialize_taldalix_sensor_cameragimbal, Serialize_taldalix_sensor_cameragimbal),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERAGIMBAL, typeof(mavlink_taldalix_param_sensor_cameragimbal_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_SUPERVOLO, typeof(mavlink_taldalix_sensor_supervolo_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SUPERVOLO, typeof(mavlink_taldalix_param_sensor_supervolo_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_SILVUSRADIO, typeof(mavlink_taldalix_sensor_silvusradio_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SILVUSRADIO, typeof(mavlink_taldalix_param_sensor_silvusradio_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_SENSOR_CSTAR, typeof(mavlink_taldalix_sensor_cstar_t)),
            taldalix(MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CSTAR, typeof(mavlink_taldalix_param_sensor_cstar_t)),
        };

        /// <summary>
        /// Keys the table by msgid for get_message_info. ToDictionary throws on a repeated id,
        /// which would fail the type's initialization, so each id may appear only once in the
        /// table; this field must also stay below the table, because static initializers within one
        /// file run in textual order.
        /// </summary>
        private static readonly Dictionary<uint, message_info> message_infos_by_id = MAVLINK_MESSAGE_INFOS.ToDictionary(m => m.msgid);

        /// <summary>
        /// The table entry for a message id; an unknown id gives an entry with length 0.
        /// </summary>
        public static message_info get_message_info(uint msgid)
        {
            // On a miss, info keeps its default value and is returned as is; the frame builder and
            // the parser both treat a null type as an unknown id.
            message_infos_by_id.TryGetValue(msgid, out var info);
            return info;
        }

        private static message_info standard(MAVLINK_MSG_ID id, byte crc, int minlength, Type type)
        {
            // Standard entries keep the MAVLink minimum length given here and take the full length
            // from the record's layout; the deserializer lambda captures type, so each entry reads
            // its own record class.
            return new message_info((uint)id, id.ToString(), crc, minlength, layout_length(type), type,
                b => deserialize_fields(type, b), serialize_fields);
        }

        /// <summary>
        /// A taldalix entry: CRC_EXTRA by the MAVLink rule over the record's fields, which are all
        /// base fields. Without a Serialize_x/Deserialize_x pair the record marshals by its field
        /// layout and length is that layout's size.
        /// </summary>
        private static message_info taldalix(MAVLINK_MSG_ID id, Type type, int length = 0,
            DeserializeDelegate deserializer = null, SerializeDelegate serializer = null)
        {
            // Only the deserializer decides the path: without one, any length passed in is
            // replaced by the layout size and both converters become the reflection ones.
            if (deserializer == null)
            {
                length = layout_length(type);
                deserializer = b => deserialize_fields(type, b);
                serializer = serialize_fields;
            }
            // CRC_EXTRA is hashed from the enum name, for example "TALDALIX_COMMAND", and the
            // record's fields; minlength and length are passed the same value.
            return new message_info((uint)id, id.ToString(), crc_extra(id.ToString(), type), length, length, type,
                deserializer, serializer);
        }

        /// <summary>
        /// Copies an array into exactly `length` bytes: a shorter array is padded with zeros, a
        /// longer one is cut, and null gives all zeros.
        /// </summary>
        public static byte[] serialize_array<T>(T[] array, int length, int elementSize) where T : struct
        {
            // Example: an int array {1,2,3} with length 8 and elementSize 4 copies min(3, 2) * 4 =
            // 8 bytes and drops the third element; with length 10 it still copies 8 bytes, since
            // 10 / 4 rounds down to 2, and the last two bytes stay zero.
            var bytes = new byte[length];
            if (array != null)
                Buffer.BlockCopy(array, 0, bytes, 0, Math.Min(array.Length, length / elementSize) * elementSize);
            return bytes;
        }

        /// <summary>
        /// Reads length / elementSize elements starting at offset, so a remainder shorter than one
        /// element is ignored. BlockCopy throws if buf does not hold that many bytes after offset,
        /// and it needs T to be a primitive type.
        /// </summary>
        public static T[] parse_array<T>(byte[] buf, int offset, int length, int elementSize) where T : struct
        {
            var array = new T[length / elementSize];
            Buffer.BlockCopy(buf, offset, array, 0, array.Length * elementSize);
            return array;
        }

        /// <summary>
        /// The public fields of a message class in declaration order, which is its wire order.
        /// </summary>
        private static IEnumerable<FieldInfo> wire_fields(Type type)
        {
            // GetFields promises no particular order, so the sort by metadata token is what fixes
            // the wire order. serialize_fields, deserialize_fields, layout_length and crc_extra
            // all depend on walking this same sequence.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken);
        }

        private static int field_count(FieldInfo f)
        {
            // Width in elements: the MarshalAs SizeConst for arrays and strings, and 1 for a
            // scalar or any field without that attribute.
            return f.GetCustomAttribute<MarshalAsAttribute>()?.SizeConst ?? 1;
        }

        private static Type element_type(FieldInfo f)
        {
            // A string counts as one byte per character and an array by its element type. An enum
            // is then reduced to its underlying integer type, so Marshal.SizeOf,
            // Convert.ChangeType, Array.CreateInstance and Buffer.BlockCopy all work on a
            // primitive.
            Type t = f.FieldType == typeof(string) ? typeof(byte) : f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            return t.IsEnum ? Enum.GetUnderlyingType(t) : t;
        }

        private static int layout_length(Type type)
        {
            // Example: a uint field followed by a byte array with SizeConst 6 gives 1 * 4 + 6 * 1
            // = 10 bytes.
            return wire_fields(type).Sum(f => field_count(f) * Marshal.SizeOf(element_type(f)));
        }

        /// <summary>
        /// Writes every field little-endian in declaration order. Arrays and strings take their
        /// SizeConst width, padded or cut like serialize_array; a null array goes out as zeros.
        /// </summary>
        public static byte[] serialize_fields(object o)
        {
            using var memoryStream = new MemoryStream();
            using (var binaryWriter = new BinaryWriter(memoryStream))
            {
                foreach (FieldInfo f in wire_fields(o.GetType()))
                {
                    object value = f.GetValue(o);
                    Type t = element_type(f);
                    int size = Marshal.SizeOf(t);
                    // Strings are ASCII-encoded, so a character outside ASCII becomes '?'; a null
                    // string goes out as SizeConst zero bytes.
                    if (f.FieldType == typeof(string))
                        binaryWriter.Write(serialize_array(Encoding.ASCII.GetBytes((string)value ?? ""), field_count(f), 1));
                    else if (f.FieldType.IsArray)
                    {
                        // The slot always takes the full SizeConst width. Example: a ushort array
                        // of 5 elements with SizeConst 4 gets an 8-byte slot, and only the first 8
                        // of its 10 bytes are copied.
                        var bytes = new byte[field_count(f) * size];
                        if (value != null)
                            Buffer.BlockCopy((Array)value, 0, bytes, 0, Math.Min(Buffer.ByteLength((Array)value), bytes.Length));
                        binaryWriter.Write(bytes);
                    }
                    else
                    {
                        var bytes = new byte[size];
                        // A scalar is converted to the element type (an enum to its underlying
                        // integer) and put into a one-element array, because Buffer.BlockCopy only
                        // takes arrays; this yields the value's bytes in memory order.
                        var one = Array.CreateInstance(t, 1);
                        one.SetValue(Convert.ChangeType(value, t), 0);
                        Buffer.BlockCopy(one, 0, bytes, 0, size);
                        binaryWriter.Write(bytes);
                    }
                }
            }
            // Runs after the inner using block, whose disposal flushes every write and closes the
            // stream; MemoryStream.ToArray still works on a closed stream.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads a message class from its field layout; spanBuf must hold the full length (the
        /// parser zero-fills a truncated MAVLink 2 payload first).
        /// </summary>
        public static object deserialize_fields(Type type, ReadOnlySpan<byte> spanBuf)
        {
            // The instance stays boxed as object, so FieldInfo.SetValue changes this very object
            // even when the message type is a struct. The type needs a parameterless constructor,
            // which a struct always has.
            object o = Activator.CreateInstance(type);
            // Walks the buffer in the same order and widths that serialize_fields writes, so a
            // record round-trips field for field.
            int offset = 0;
            foreach (FieldInfo f in wire_fields(type))
            {
                Type t = element_type(f);
                int count = field_count(f);
                int size = Marshal.SizeOf(t) * count;
                // Slice throws ArgumentOutOfRangeException when the buffer ends before this
                // field's end, which is why a short payload has to be padded first.
                byte[] bytes = spanBuf.Slice(offset, size).ToArray();
                offset += size;
                if (f.FieldType == typeof(string))
                    f.SetValue(o, Encoding.ASCII.GetString(bytes).Split('\0')[0]);
                else
                {
                    // Scalars also go through a one-element array, so one BlockCopy serves both
                    // cases. For a scalar, element 0 is taken, and an enum field is rebuilt from
                    // its underlying value by Enum.ToObject.
                    var array = Array.CreateInstance(t, count);
                    Buffer.BlockCopy(bytes, 0, array, 0, size);
                    if (f.FieldType.IsArray)
                        f.SetValue(o, array);
                    else
                        f.SetValue(o, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, array.GetValue(0)) : array.GetValue(0));
                }
            }
            return o;
        }

        private static string mavlink_type_name(Type t)
        {
            // Gives the MAVLink type name that crc_extra hashes. The type has already been passed
            // through element_type, so an enum field hashes as its underlying integer type. Single
            // maps to "float", and every other type code falls to "double".
            return Type.GetTypeCode(t) switch
            {
                TypeCode.Byte => "uint8_t",
                TypeCode.SByte => "int8_t",
                TypeCode.UInt16 => "uint16_t",
                TypeCode.Int16 => "int16_t",
                TypeCode.UInt32 => "uint32_t",
                TypeCode.Int32 => "int32_t",
                TypeCode.UInt64 => "uint64_t",
                TypeCode.Int64 => "int64_t",
                TypeCode.Single => "float",
                _ => "double",
            };
        }

        /// <summary>
        /// MAVLink's CRC_EXTRA rule: x25 over "NAME ", then for each base field in wire order its
        /// type and name each followed by a space (and the array length as one byte for an array),
        /// folded to one byte. A string field counts as a char array.
        /// </summary>
        public static byte crc_extra(string name, Type type)
        {
            // Any change to the record's name, field names, field types, array widths or field
            // order changes the resulting byte. Frames then fail the checksum at a peer built from
            // the other definition.
            ushort crc = crc_accumulate_str(name + " ", 0xFFFF);
            foreach (FieldInfo f in wire_fields(type))
            {
                crc = crc_accumulate_str((f.FieldType == typeof(string) ? "char" : mavlink_type_name(element_type(f))) + " ", crc);
                crc = crc_accumulate_str(f.Name + " ", crc);
                // Example: a field declared with SizeConst 16 adds the single byte 16 after its
                // name.
                if (f.FieldType.IsArray || f.FieldType == typeof(string))
                    crc = crc_accumulate((byte)field_count(f), crc);
            }
            // Folds the 16-bit value to one byte: 0x1234 gives 0x34 ^ 0x12 = 0x26.
            return (byte)((crc & 0xFF) ^ (crc >> 8));
        }

        public static ushort crc_accumulate(byte b, ushort crc)
        {
            // The shifts promote to int. unchecked lets the byte and ushort casts truncate them
            // without overflow checks, even in a checked build.
            unchecked
            {
                // One x25 step: the input byte is mixed with the low byte of the running value and
                // then spread back by the shifts below. Each call advances the checksum by exactly
                // one byte.
                byte ch = (byte)(b ^ (byte)(crc & 0x00ff));
                ch = (byte)(ch ^ (ch << 4));
                return (ushort)((crc >> 8) ^ (ch << 8) ^ (ch << 3) ^ (ch >> 4));
            }
        }

        public static ushort crc_accumulate_str(string s, ushort crc)
        {
            // Hashes the ASCII bytes of s in order; crc_extra uses it for the message name, type
            // names and field names.
            foreach (byte b in Encoding.ASCII.GetBytes(s))
                crc = crc_accumulate(b, crc);
            return crc;
        }

        public static ushort crc_calculate(byte[] buf, int offset, int length)
        {
            // Every frame checksum starts from the 0xFFFF seed. The frame builder and the parser
            // pass offset 1 to leave out the start byte and then feed in the entry's CRC_EXTRA
            // through crc_accumulate. Example: a MAVLink 2 frame with a 20-byte payload covers 9 +
            // 20 = 29 bytes here.
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
                crc = crc_accumulate(buf[i], crc);
            return crc;
        }
    }
}
