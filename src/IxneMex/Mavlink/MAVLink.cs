/*
 * Declares field-only payload classes for MAVLink messages, plus a message_info record. The record
 * ties a message id to its name, checksum byte, payload size bounds, payload Type and a serialize
 * and a deserialize delegate. The payload classes are nested partial classes of the MAVLink
 * partial class and hold no logic. Fixed-size arrays and strings carry MarshalAs attributes, so
 * when marshaled each takes a set number of inline bytes or characters. The custom taldalix
 * messages fall into commands, per-vehicle state and parameter sets, and per-sensor report and
 * parameter pairs that share a common header and trailer. The remaining classes mirror standard
 * MAVLink common messages.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace IxneMex.Mavlink
{
    public partial class MAVLink
    {
        public partial class mavlink_taldalix_command_t
        {
            /// <summary>
            /// Command payload. The seven parameters are int rather than the float params of the
            /// standard MAVLink COMMAND_LONG, so they carry whole numbers only. Fields run from the
            /// widest type down, the MAVLink wire ordering, with the TALDALIX_CMD selector and the
            /// addressing bytes last.
            /// </summary>
            public uint command_sequence;
            public int param1;
            public int param2;
            public int param3;
            public int param4;
            public int param5;
            public int param6;
            public int param7;
            public ushort mission_sequence;
            public TALDALIX_CMD command;
            /// <summary>
            /// target_system and target_component are single bytes, so each addresses ids 0 to 255.
            /// </summary>
            public byte target_system;
            public byte target_component;
        }

        public partial class mavlink_taldalix_comm_group_configuration_t
        {
            /// <summary>
            /// mavlink_id is a single byte, so any id it assigns fits in 0 to 255.
            /// </summary>
            public byte mavlink_id;
            /// <summary>
            /// When marshaled, a ByValArray field takes exactly SizeConst elements inline, whatever
            /// length the assigned array has. The 32-byte group name and 13-byte callsign match the
            /// sizes in the registration message, so these values fit both messages unchanged.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] comm_group_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] callsign;
        }

        public partial class mavlink_taldalix_param_request_read_t
        {
            /// <summary>
            /// The whole payload is the two addressing bytes; it names no particular parameter.
            /// </summary>
            public byte target_system;
            public byte target_component;
        }

        public partial class mavlink_taldalix_message_t
        {
            /// <summary>
            /// Timestamped text with a MAV_SEVERITY level; the ulong time leads as the widest
            /// field.
            /// </summary>
            public ulong time_usec;
            public MAV_SEVERITY severity;
            /// <summary>
            /// ByValTStr with SizeConst 49 makes text a fixed 49-character inline buffer when
            /// marshaled. The managed string itself has no length limit until that point.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 49)]
            public string text;
        }

        public partial class mavlink_taldalix_mission_transfer_t
        {
            /// <summary>
            /// command_sequence leads as the widest field, then the ushort part count, which caps
            /// mission_parts at 65535, then the single bytes and the two arrays.
            /// </summary>
            public uint command_sequence;
            public ushort mission_parts;
            public byte target_system;
            public byte transfer_direction;
            /// <summary>
            /// mission_id and mission_name are fixed 32-byte arrays. mission_id has the same size
            /// as the mission_id in the copter, rover and plane state reports.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] mission_id;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] mission_name;
        }

        public partial class mavlink_taldalix_comm_registration_t
        {
            /// <summary>
            /// Registration record with a uint hardware id, a byte system_type and three fixed
            /// arrays. system_type is a plain byte here while the state reports type it as
            /// MAV_TYPE, so comparing the two in C# needs a cast.
            /// </summary>
            public uint micro_hard_id;
            public byte system_type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] comm_group_name;
            /// <summary>
            /// The serial number here is 16 bytes. The sensor messages use a 33-byte serial_num and
            /// weatherpak state uses a uint, so the three forms are not interchangeable.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] serial_number;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] callsign;
        }

        public partial class mavlink_taldalix_state_copter_t
        {
            /// <summary>
            /// Copter state report. It opens with a signed long state_sequence, a ulong time_usec
            /// and a uint command_sequence, the same three leading fields every state and sensor
            /// report in this file uses. Positions for destination, target, home and the current
            /// fix are int triplets, so each holds a whole-number value, not a float.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int destination_latitude;
            public int destination_longitude;
            /// <summary>
            /// Altitudes use three suffixes, ahl, amsl and agl, each in its own int field. Home
            /// altitude is amsl while destination and target altitudes are ahl.
            /// </summary>
            public int destination_altitude_ahl;
            public int target_latitude;
            public int target_longitude;
            public int target_altitude_ahl;
            public int home_latitude;
            public int home_longitude;
            public int home_altitude_amsl;
            public int immediate_altitude_ahl;
            public uint estimated_run_time;
            public int interval_cell;
            public int interval_sat;
            public int mission_delay;
            public uint custom_mode;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            /// <summary>
            /// The accuracy figures h_acc, v_acc, vel_acc and hdg_acc use the same names and uint
            /// type as the trailing fields of gps_raw_int_t below.
            /// </summary>
            public uint h_acc;
            public uint v_acc;
            public uint vel_acc;
            public uint hdg_acc;
            public float groundspeed;
            public int altitude_ahl;
            public int altitude_agl;
            public float airspeed;
            public ushort mission_sequence;
            /// <summary>
            /// heading, roll and pitch are signed 16-bit values with a range of -32768 to 32767.
            /// </summary>
            public short heading;
            public ushort voltage_battery;
            /// <summary>
            /// system_temperature holds six shorts inline. The relay, beacon and silvusradio
            /// reports carry a single short under the same name, so code that spans these types
            /// cannot treat the field the same way.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] system_temperature;
            public EKF_STATUS_FLAGS ekf_status_flags;
            public short roll;
            public short pitch;
            public MAV_TYPE system_type;
            /// <summary>
            /// subscription, fly, pause and speed are raw bytes with no enum. Only ASSET_STATE_FLAG
            /// gives typed meaning among these settings.
            /// </summary>
            public byte subscription;
            public byte fly;
            public byte pause;
            public byte speed;
            public ASSET_STATE_FLAG flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] mission_id;
            public byte mission_active;
            /// <summary>
            /// mission_upload is signed, unlike mission_active, so it can hold negative values down
            /// to -128.
            /// </summary>
            public sbyte mission_upload;
            public COMM_INTERFACE transmit_interface;
            /// <summary>
            /// The signal strengths for the three link kinds are signed bytes with a range of -128
            /// to 127, next to transmit_interface.
            /// </summary>
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public MAV_MODE_FLAG base_mode;
            public MAV_STATE system_status;
            public GPS_FIX_TYPE gps_fix_type;
            public byte gps_satellites_visible;
            /// <summary>
            /// battery_remaining is a signed byte like the one in the standard SYS_STATUS below,
            /// where MAVLink uses -1 to mean the value is not sent.
            /// </summary>
            public sbyte battery_remaining;
        }

        public partial class mavlink_taldalix_state_rover_t
        {
            /// <summary>
            /// Rover state follows the copter layout without immediate_altitude_ahl, vel_acc,
            /// hdg_acc, altitude_ahl, altitude_agl, airspeed, ekf_status_flags, roll, pitch and
            /// fly. Marshaled layout follows field order, so the two classes cannot be read as one
            /// another even where names match.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int destination_latitude;
            public int destination_longitude;
            public int destination_altitude_ahl;
            public int target_latitude;
            public int target_longitude;
            public int target_altitude_ahl;
            public int home_latitude;
            public int home_longitude;
            public int home_altitude_amsl;
            public uint estimated_run_time;
            public int interval_cell;
            public int interval_sat;
            public int mission_delay;
            public uint custom_mode;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public uint h_acc;
            public uint v_acc;
            public float groundspeed;
            public ushort mission_sequence;
            public short heading;
            public ushort voltage_battery;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] system_temperature;
            public MAV_TYPE system_type;
            public byte subscription;
            public byte pause;
            public byte speed;
            public ASSET_STATE_FLAG flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] mission_id;
            public byte mission_active;
            public sbyte mission_upload;
            public COMM_INTERFACE transmit_interface;
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public MAV_MODE_FLAG base_mode;
            public MAV_STATE system_status;
            public GPS_FIX_TYPE gps_fix_type;
            public byte gps_satellites_visible;
            public sbyte battery_remaining;
        }

        public partial class mavlink_taldalix_state_plane_t
        {
            /// <summary>
            /// Plane state follows the copter layout without the four GPS accuracy fields. It adds
            /// wind_speed, wind_vertical_speed, wind_direction, heading_sp, airspeed_sp and
            /// climb_rate.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int destination_latitude;
            public int destination_longitude;
            public int destination_altitude_ahl;
            public int target_latitude;
            public int target_longitude;
            public int target_altitude_ahl;
            public int home_latitude;
            public int home_longitude;
            public int home_altitude_amsl;
            public int immediate_altitude_ahl;
            public uint estimated_run_time;
            public int interval_cell;
            public int interval_sat;
            public int mission_delay;
            public uint custom_mode;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public float groundspeed;
            public float wind_speed;
            public float wind_vertical_speed;
            public int altitude_ahl;
            public int altitude_agl;
            public float airspeed;
            public ushort mission_sequence;
            public short heading;
            /// <summary>
            /// wind_direction is a short here but a float in the weatherpak report, so the two are
            /// not directly comparable without conversion.
            /// </summary>
            public short wind_direction;
            public ushort voltage_battery;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] system_temperature;
            public EKF_STATUS_FLAGS ekf_status_flags;
            public short roll;
            public short pitch;
            public short heading_sp;
            public MAV_TYPE system_type;
            public byte subscription;
            public byte fly;
            public byte pause;
            public byte speed;
            public ASSET_STATE_FLAG flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] mission_id;
            public byte mission_active;
            public sbyte mission_upload;
            public COMM_INTERFACE transmit_interface;
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public MAV_MODE_FLAG base_mode;
            public MAV_STATE system_status;
            public GPS_FIX_TYPE gps_fix_type;
            public byte gps_satellites_visible;
            public sbyte battery_remaining;
            /// <summary>
            /// airspeed_sp and climb_rate follow battery_remaining. As a byte, airspeed_sp spans 0
            /// to 255; as an sbyte, climb_rate spans -128 to 127.
            /// </summary>
            public byte airspeed_sp;
            public sbyte climb_rate;
        }

        public partial class mavlink_taldalix_state_relay_t
        {
            /// <summary>
            /// Relay state has no navigation or mission fields. It carries position, battery, a
            /// single temperature short, link figures and GPS data, and adds gps_state, which the
            /// copter, rover and plane reports lack.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int interval_cell;
            public int interval_sat;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public ushort voltage_battery;
            public short system_temperature;
            public MAV_TYPE system_type;
            public byte subscription;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public COMM_INTERFACE transmit_interface;
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public GPS_FIX_TYPE gps_fix_type;
            public byte gps_satellites_visible;
            public GPS_STATE gps_state;
            public sbyte battery_remaining;
        }

        public partial class mavlink_taldalix_state_beacon_t
        {
            /// <summary>
            /// Beacon state resembles the relay report but adds groundspeed and heading. It drops
            /// gps_fix_type and gps_satellites_visible, leaving gps_state as its only GPS status.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int interval_cell;
            public int interval_sat;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public float groundspeed;
            public short heading;
            public ushort voltage_battery;
            public short system_temperature;
            public MAV_TYPE system_type;
            public byte subscription;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public COMM_INTERFACE transmit_interface;
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public GPS_STATE gps_state;
            public sbyte battery_remaining;
        }

        public partial class mavlink_taldalix_state_weatherpak_t
        {
            /// <summary>
            /// Weather station state combines position with accuracy figures and float readings for
            /// wind, heading, absolute pressure and humidity. A single short temperature sits
            /// beside the six-element system_temperature array.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public uint estimated_run_time;
            public int interval_cell;
            public int interval_sat;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public uint h_acc;
            public uint v_acc;
            /// <summary>
            /// serial_number is a uint here, not the byte arrays that the registration and sensor
            /// messages use.
            /// </summary>
            public uint serial_number;
            public float wind_speed;
            public float wind_direction;
            public float wind_std_dev;
            public float magnet_heading;
            public float press_abs;
            public float relative_humidity;
            public ushort voltage_battery;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public short[] system_temperature;
            public short temperature;
            public MAV_TYPE system_type;
            public byte subscription;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public COMM_INTERFACE transmit_interface;
            public sbyte los_rssi;
            public sbyte cellular_rssi;
            public sbyte satellite_rssi;
            public GPS_FIX_TYPE gps_fix_type;
            public byte gps_satellites_visible;
            public sbyte battery_remaining;
            /// <summary>
            /// system_mode is a raw byte placed after battery_remaining at the end of the layout.
            /// </summary>
            public byte system_mode;
        }

        public partial class mavlink_taldalix_state_frnd_compact_t
        {
            /// <summary>
            /// Compact state with a MAV_TYPE, a 15-byte IMEI array and a 53-byte payload. The
            /// payload has no typed fields here, so its bytes are read by whatever code consumes
            /// them.
            /// </summary>
            public MAV_TYPE system_type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public byte[] IMEI;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 53)]
            public byte[] payload;
        }

        public partial class mavlink_taldalix_param_copter_t
        {
            /// <summary>
            /// Copter parameters. Each of the two rally points is an int latitude and longitude
            /// plus a short height. There is a target_system but no target_component, unlike the
            /// sensor parameter messages.
            /// </summary>
            public uint command_sequence;
            public uint tether_length_max;
            public int rally_point_1_latitude;
            public int rally_point_1_longitude;
            public int rally_point_2_latitude;
            public int rally_point_2_longitude;
            /// <summary>
            /// The limits are ushort, spanning 0 to 65535; a negative value cannot be stored.
            /// </summary>
            public ushort wp_radius;
            public ushort fs_batt_voltage;
            public ushort fence_alt_max;
            public ushort fence_radius;
            public ushort rtl_alt;
            public ushort wpnav_speed;
            public ushort fs_rangefinder_alt;
            /// <summary>
            /// Rally heights are short, limited to -32768 to 32767, while the altitudes in the
            /// state reports are int.
            /// </summary>
            public short rally_point_1_ahl;
            public short rally_point_2_ahl;
            public byte target_system;
            public byte fs_batt_enable;
            public byte fence_enable;
            public byte fs_thr_enable;
            public byte fs_ekf_action;
            public byte fs_rangefinder;
            /// <summary>
            /// batt_num_cells as a byte caps the cell count at 255.
            /// </summary>
            public byte batt_num_cells;
            public byte mavlink_enable;
        }

        public partial class mavlink_taldalix_param_rover_t
        {
            /// <summary>
            /// Rover parameters are the copter set without tether_length_max, fence_alt_max,
            /// rtl_alt, fs_rangefinder_alt and fs_rangefinder.
            /// </summary>
            public uint command_sequence;
            public int rally_point_1_latitude;
            public int rally_point_1_longitude;
            public int rally_point_2_latitude;
            public int rally_point_2_longitude;
            public ushort wp_radius;
            public ushort fs_batt_voltage;
            public ushort fence_radius;
            public ushort wpnav_speed;
            public short rally_point_1_ahl;
            public short rally_point_2_ahl;
            public byte target_system;
            public byte fs_batt_enable;
            public byte fence_enable;
            public byte fs_thr_enable;
            public byte fs_ekf_action;
            public byte batt_num_cells;
            public byte mavlink_enable;
        }

        public partial class mavlink_taldalix_param_plane_t
        {
            /// <summary>
            /// Plane parameters are the copter set plus vtol_transition_alt, a ushort placed after
            /// the short rally heights.
            /// </summary>
            public uint command_sequence;
            public uint tether_length_max;
            public int rally_point_1_latitude;
            public int rally_point_1_longitude;
            public int rally_point_2_latitude;
            public int rally_point_2_longitude;
            public ushort wp_radius;
            public ushort fs_batt_voltage;
            public ushort fence_alt_max;
            public ushort fence_radius;
            public ushort rtl_alt;
            public ushort wpnav_speed;
            public ushort fs_rangefinder_alt;
            public short rally_point_1_ahl;
            public short rally_point_2_ahl;
            public ushort vtol_transition_alt;
            public byte target_system;
            public byte fs_batt_enable;
            public byte fence_enable;
            public byte fs_thr_enable;
            public byte fs_ekf_action;
            public byte fs_rangefinder;
            public byte batt_num_cells;
            public byte mavlink_enable;
        }

        public partial class mavlink_taldalix_param_relay_t
        {
            /// <summary>
            /// The relay, beacon and weatherpak parameter classes have identical field layouts, so
            /// their marshaled bytes alone cannot tell which of the three was sent.
            /// </summary>
            public uint command_sequence;
            public ushort fs_batt_voltage;
            public byte target_system;
            public byte fs_batt_enable;
            public byte batt_num_cells;
        }

        public partial class mavlink_taldalix_param_beacon_t
        {
            /// <summary>
            /// Same five fields as the relay parameters.
            /// </summary>
            public uint command_sequence;
            public ushort fs_batt_voltage;
            public byte target_system;
            public byte fs_batt_enable;
            public byte batt_num_cells;
        }

        public partial class mavlink_taldalix_param_weatherpak_t
        {
            /// <summary>
            /// Same five fields as the relay parameters.
            /// </summary>
            public uint command_sequence;
            public ushort fs_batt_voltage;
            public byte target_system;
            public byte fs_batt_enable;
            public byte batt_num_cells;
        }

        public partial class mavlink_taldalix_param_sensor_priverio_t
        {
            /// <summary>
            /// Sensor parameter messages share command_sequence, the two addressing bytes and a
            /// 33-byte serial_num the same size as serial_num in the sensor reports. camera_index
            /// is the only extra field here.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public byte camera_index;
        }

        public partial class mavlink_taldalix_param_sensor_camera_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            /// <summary>
            /// auto_acquire and auto_upload are signed bytes and image_dist is unsigned. The
            /// cameragimbal parameters repeat the same three trailing fields.
            /// </summary>
            public sbyte auto_acquire;
            public sbyte auto_upload;
            public byte image_dist;
        }

        public partial class mavlink_taldalix_param_sensor_gripper_t
        {
            /// <summary>
            /// Carries only the common sensor parameter header and serial_num.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_issms_t
        {
            /// <summary>
            /// Carries only the common sensor parameter header and serial_num.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_battery_t
        {
            /// <summary>
            /// Sensor reports open with the same three sequence and time fields as the state
            /// reports. They end with serial_num, TALDALIX_SENSOR_FLAG flags, a cycle_count byte
            /// and a 32-byte param_hash, with readings in between and any single-byte extras after
            /// the hash.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int current_consumed;
            public int ttg;
            public short temp;
            public ushort voltage;
            /// <summary>
            /// current is a signed short and can be negative, while voltage is an unsigned ushort.
            /// </summary>
            public short current;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte soc;
            /// <summary>
            /// error is signed while soc, alarm and alarm_reason are unsigned bytes.
            /// </summary>
            public sbyte error;
            public byte alarm;
            public byte alarm_reason;
        }

        public partial class mavlink_taldalix_sensor_flow_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            /// <summary>
            /// actual is a signed int, the same type as the setpoint in the flow parameter message.
            /// </summary>
            public int actual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
        }

        public partial class mavlink_taldalix_sensor_switch_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            /// <summary>
            /// status is the only reading, a byte placed after param_hash.
            /// </summary>
            public byte status;
        }

        public partial class mavlink_taldalix_sensor_ac_current_t
        {
            /// <summary>
            /// The AC and DC current reports have identical layouts, so their marshaled bytes
            /// cannot tell them apart.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int current;
            public uint voltage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte status;
        }

        public partial class mavlink_taldalix_sensor_dc_current_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int current;
            public uint voltage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte status;
        }

        public partial class mavlink_taldalix_sensor_waes_t
        {
            /// <summary>
            /// Two current and voltage pairs, then fan, flow and weather readings. Every reading
            /// except the two currents is uint, so as stored they cannot go below zero.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int current_one;
            public uint voltage_one;
            public int current_two;
            public uint voltage_two;
            public uint fan;
            public uint flow;
            public uint ambient_temp;
            public uint barometric_pressure;
            public uint relative_humidity;
            public uint wind_speed;
            public uint wind_direction;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte status;
            /// <summary>
            /// status and wind_status are separate trailing bytes after param_hash.
            /// </summary>
            public byte wind_status;
        }

        public partial class mavlink_taldalix_sensor_camera_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            /// <summary>
            /// camera_id and camera_flags follow param_hash; the cameragimbal report repeats both.
            /// </summary>
            public byte camera_id;
            public SENSOR_CAMERA_FLAG camera_flags;
        }

        public partial class mavlink_taldalix_sensor_priverio_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            /// <summary>
            /// The two counters are uint, and state is a signed byte after param_hash.
            /// </summary>
            public uint num_images_processed;
            public uint num_items_detected;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public sbyte state;
        }

        public partial class mavlink_taldalix_sensor_gripper_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            /// <summary>
            /// state is the only reading, a signed byte after param_hash.
            /// </summary>
            public sbyte state;
        }

        public partial class mavlink_taldalix_sensor_issms_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            /// <summary>
            /// Position as two ints followed by six short readings before the common trailer.
            /// </summary>
            public int latitude;
            public int longitude;
            public short rq_peak_vert;
            public short rq_peak_long;
            public short rq_peak_lat;
            public short peak_roll_avg;
            public short peak_roll;
            public short amb_temp;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
        }

        public partial class mavlink_taldalix_param_sensor_switch_t
        {
            /// <summary>
            /// The switch, battery, WAES, AC and DC current parameter classes all carry just the
            /// common sensor parameter header and serial_num.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_flow_t
        {
            public uint command_sequence;
            /// <summary>
            /// setpoint is an int placed ahead of the bytes as the widest field.
            /// </summary>
            public int setpoint;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_battery_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_waes_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_ac_current_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_param_sensor_dc_current_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_radeye_t
        {
            /// <summary>
            /// Radiation report with dose rate quartiles, minimum, maximum and time of maximum as
            /// uint. count_rate_avg is a ushort, temperature_avg a short, and voltage_battery_avg a
            /// trailing byte.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public uint dose_rate_q1;
            public uint dose_rate_q2;
            public uint dose_rate_q3;
            public uint dose_rate_min;
            public uint dose_rate_max;
            public uint dose_max_time;
            public ushort count_rate_avg;
            public short temperature_avg;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte voltage_battery_avg;
        }

        public partial class mavlink_taldalix_param_sensor_radeye_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_kromek_t
        {
            /// <summary>
            /// Dose and count rates with their peaks. battery_level is a trailing byte with a range
            /// of 0 to 255.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public uint dose_rate;
            public uint dose_rate_peak;
            public short unit_temperature;
            public ushort count_rate;
            public ushort count_rate_peak;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte battery_level;
        }

        public partial class mavlink_taldalix_param_sensor_kromek_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_temp_t
        {
            /// <summary>
            /// Five separate short temperatures rather than an array, unlike system_temperature in
            /// the state reports.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public short temperature_1;
            public short temperature_2;
            public short temperature_3;
            public short temperature_4;
            public short temperature_5;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
        }

        public partial class mavlink_taldalix_param_sensor_temp_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_gammatracer_t
        {
            /// <summary>
            /// dose_rate is the only reading between the header and serial_num.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public uint dose_rate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
        }

        public partial class mavlink_taldalix_sensor_cameragimbal_t
        {
            /// <summary>
            /// Ground crossing point as int latitude, longitude and altitude_msl. The camera fields
            /// from the camera report come next, then pointing and video mode flags and two bytes.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int ground_cross_latitude;
            public int ground_cross_longitude;
            public int ground_cross_altitude_msl;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte camera_id;
            public SENSOR_CAMERA_FLAG camera_flags;
            public SENSOR_CAMERAGIMBAL_MODE_FLAG pointing_mode;
            public SENSOR_CAMERAGIMBAL_VIDEO_FLAG video_mode;
            public byte is_recording;
            public byte streaming;
        }

        public partial class mavlink_taldalix_param_sensor_cameragimbal_t
        {
            /// <summary>
            /// Same camera settings as the camera parameter message, under the cameragimbal layout.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public sbyte auto_acquire;
            public sbyte auto_upload;
            public byte image_dist;
        }

        public partial class mavlink_taldalix_sensor_supervolo_t
        {
            /// <summary>
            /// motor_rpm is a ushort; charge_rate, throttle_pos and current_consumed are signed
            /// shorts. fuel_level is a trailing byte.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public ushort motor_rpm;
            public short charge_rate;
            public short throttle_pos;
            public short current_consumed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public byte fuel_level;
        }

        public partial class mavlink_taldalix_param_sensor_supervolo_t
        {
            /// <summary>
            /// Carries only the common sensor parameter header and serial_num.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_taldalix_sensor_silvusradio_t
        {
            /// <summary>
            /// Reuses names from the vehicle state reports, such as latitude, voltage_battery, a
            /// single-short system_temperature and los_rssi, but within the sensor report layout.
            /// </summary>
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            public int latitude;
            public int longitude;
            public int altitude_amsl;
            public ushort voltage_battery;
            public short system_temperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            public sbyte los_rssi;
        }

        public partial class mavlink_taldalix_param_sensor_silvusradio_t
        {
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            /// <summary>
            /// transmit_power is a signed byte after serial_num, so it can hold negative values.
            /// </summary>
            public sbyte transmit_power;
        }

        public partial class mavlink_taldalix_sensor_cstar_t
        {
            public long state_sequence;
            public ulong time_usec;
            public uint command_sequence;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
            public TALDALIX_SENSOR_FLAG flags;
            public byte cycle_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] param_hash;
            /// <summary>
            /// alert_status is typed SENSOR_CSTAR_STATUS and is the only reading.
            /// </summary>
            public SENSOR_CSTAR_STATUS alert_status;
        }

        public partial class mavlink_taldalix_param_sensor_cstar_t
        {
            /// <summary>
            /// Carries only the common sensor parameter header and serial_num.
            /// </summary>
            public uint command_sequence;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] serial_num;
        }

        public partial class mavlink_sys_status_t
        {
            /// <summary>
            /// Standard MAVLink SYS_STATUS. The three MAV_SYS_STATUS_SENSOR bitmasks report which
            /// onboard sensors are present, which are enabled and which are healthy, one bit per
            /// sensor.
            /// </summary>
            public MAV_SYS_STATUS_SENSOR onboard_control_sensors_present;
            public MAV_SYS_STATUS_SENSOR onboard_control_sensors_enabled;
            public MAV_SYS_STATUS_SENSOR onboard_control_sensors_health;
            /// <summary>
            /// In MAVLink, load is in tenths of a percent, so 500 means 50 percent. voltage_battery
            /// is in millivolts and current_battery in centiamps, where -1 means not measured.
            /// </summary>
            public ushort load;
            public ushort voltage_battery;
            public short current_battery;
            public ushort drop_rate_comm;
            public ushort errors_comm;
            public ushort errors_count1;
            public ushort errors_count2;
            public ushort errors_count3;
            public ushort errors_count4;
            public sbyte battery_remaining;
        }

        public partial class mavlink_system_time_t
        {
            /// <summary>
            /// time_unix_usec is microseconds since the Unix epoch. time_boot_ms as a uint of
            /// milliseconds wraps after about 49.7 days, since 2^32 ms is roughly 4,294,967
            /// seconds.
            /// </summary>
            public ulong time_unix_usec;
            public uint time_boot_ms;
        }

        public partial class mavlink_ping_t
        {
            public ulong time_usec;
            /// <summary>
            /// seq is a uint, so it wraps to zero after 4294967295.
            /// </summary>
            public uint seq;
            public byte target_system;
            public byte target_component;
        }

        public partial class mavlink_change_operator_control_t
        {
            public byte target_system;
            /// <summary>
            /// passkey is a fixed 25-byte inline array when marshaled.
            /// </summary>
            public byte control_request;
            public byte version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public byte[] passkey;
        }

        public partial class mavlink_change_operator_control_ack_t
        {
            public byte gcs_system_id;
            public byte control_request;
            public byte ack;
        }

        public partial class mavlink_auth_key_t
        {
            /// <summary>
            /// key is a fixed 32-byte inline array when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] key;
        }

        public partial class mavlink_set_mode_t
        {
            /// <summary>
            /// custom_mode comes first as the widest field; base_mode is typed MAV_MODE.
            /// </summary>
            public uint custom_mode;
            public byte target_system;
            public MAV_MODE base_mode;
        }

        public partial class mavlink_param_request_read_t
        {
            /// <summary>
            /// In MAVLink, a param_index of -1 tells the receiver to look up the parameter by
            /// param_id instead of by index.
            /// </summary>
            public short param_index;
            public byte target_system;
            public byte target_component;
            /// <summary>
            /// param_id is a 16-character inline buffer when marshaled. MAVLink ids are up to 16
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string param_id;
        }

        public partial class mavlink_param_request_list_t
        {
            public byte target_system;
            public byte target_component;
        }

        public partial class mavlink_param_value_t
        {
            /// <summary>
            /// param_value is a float whatever the parameter's type, and param_type tells how to
            /// read it. param_index runs from 0 to param_count - 1, so with a count of 300 the last
            /// index is 299.
            /// </summary>
            public float param_value;
            public ushort param_count;
            public ushort param_index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string param_id;
            public MAV_PARAM_TYPE param_type;
        }

        public partial class mavlink_param_set_t
        {
            /// <summary>
            /// Same value, id and type layout as param_value_t, addressed with target_system and
            /// target_component instead of carrying an index and count.
            /// </summary>
            public float param_value;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string param_id;
            public MAV_PARAM_TYPE param_type;
        }

        public partial class mavlink_gps_raw_int_t
        {
            /// <summary>
            /// In MAVLink, lat and lon are degrees times 10^7 and alt is millimetres. A lat of
            /// 473977418 reads as 47.3977418 degrees, and an alt of 500000 as 500 metres.
            /// </summary>
            public ulong time_usec;
            public int lat;
            public int lon;
            public int alt;
            /// <summary>
            /// eph, epv, vel and cog are ushort. MAVLink uses 65535 to mark each of them as
            /// unknown.
            /// </summary>
            public ushort eph;
            public ushort epv;
            public ushort vel;
            public ushort cog;
            public GPS_FIX_TYPE fix_type;
            public byte satellites_visible;
            /// <summary>
            /// The fields from alt_ellipsoid on break the size-descending order because they follow
            /// the base fields. In MAVLink these are extension fields.
            /// </summary>
            public int alt_ellipsoid;
            public uint h_acc;
            public uint v_acc;
            public uint vel_acc;
            public uint hdg_acc;
            /// <summary>
            /// In MAVLink, a yaw of 0 means not available and 36000 means north.
            /// </summary>
            public ushort yaw;
        }

        public partial class mavlink_gps_status_t
        {
            /// <summary>
            /// The five 20-element arrays are parallel, with one entry per satellite at the same
            /// index. MAVLink reports at most 20 satellites here.
            /// </summary>
            public byte satellites_visible;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] satellite_prn;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] satellite_used;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] satellite_elevation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] satellite_azimuth;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] satellite_snr;
        }

        public partial class mavlink_scaled_imu_t
        {
            /// <summary>
            /// Nine shorts give acceleration, rotation rate and magnetic field per axis.
            /// temperature is a trailing field.
            /// </summary>
            public uint time_boot_ms;
            public short xacc;
            public short yacc;
            public short zacc;
            public short xgyro;
            public short ygyro;
            public short zgyro;
            public short xmag;
            public short ymag;
            public short zmag;
            public short temperature;
        }

        public partial class mavlink_raw_imu_t
        {
            public ulong time_usec;
            public short xacc;
            public short yacc;
            public short zacc;
            public short xgyro;
            public short ygyro;
            public short zgyro;
            public short xmag;
            public short ymag;
            public short zmag;
            /// <summary>
            /// id and temperature come after the per-axis shorts, out of size order. The byte id
            /// sits before the short temperature, as MAVLink extension fields do.
            /// </summary>
            public byte id;
            public short temperature;
        }

        public partial class mavlink_raw_pressure_t
        {
            public ulong time_usec;
            /// <summary>
            /// Raw pressure readings are signed shorts following a ulong timestamp.
            /// </summary>
            public short press_abs;
            public short press_diff1;
            public short press_diff2;
            public short temperature;
        }

        public partial class mavlink_scaled_pressure_t
        {
            public uint time_boot_ms;
            public float press_abs;
            public float press_diff;
            public short temperature;
            /// <summary>
            /// temperature_press_diff follows temperature as a trailing field.
            /// </summary>
            public short temperature_press_diff;
        }

        public partial class mavlink_attitude_t
        {
            /// <summary>
            /// In MAVLink, roll, pitch and yaw are radians and the three speeds are radians per
            /// second, so 1.5708 is about 90 degrees.
            /// </summary>
            public uint time_boot_ms;
            public float roll;
            public float pitch;
            public float yaw;
            public float rollspeed;
            public float pitchspeed;
            public float yawspeed;
        }

        /// <summary>
        /// Describes one message: its id, name, checksum byte, payload size bounds, payload Type
        /// and conversion delegates. Being a struct, each copy holds its own values, and the
        /// internal setters stop code outside this assembly from changing them after construction.
        /// </summary>
        public struct message_info
        {
            /// <summary>
            /// msgid is a uint, wide enough for the 24-bit message ids of MAVLink 2.
            /// </summary>
            public uint msgid { get; internal set; }
            public string name { get; internal set; }
            /// <summary>
            /// MAVLink gives each message a one-byte CRC_EXTRA seed, mixed into its frame checksum
            /// so a sender and receiver with different field layouts disagree on the checksum.
            /// </summary>
            public byte crc { get; internal set; }
            /// <summary>
            /// In MAVLink 2, minlength is the payload size without extension fields. A received
            /// payload shorter than length has its missing tail read as zeros.
            /// </summary>
            public int minlength { get; internal set; }
            public int length { get; internal set; }
            public Type type { get; internal set; }
            public DeserializeDelegate deserializer { get; internal set; }
            public SerializeDelegate serializer { get; internal set; }

            /// <summary>
            /// Assigns all eight values without checking them. A null delegate or a minlength above
            /// length is stored as given.
            /// </summary>
            public message_info(uint msgid, string name, byte crc, int minlength, int length, Type type, DeserializeDelegate deserializer, SerializeDelegate serializer)
            {
                this.msgid = msgid;
                this.name = name;
                this.crc = crc;
                this.minlength = minlength;
                this.length = length;
                this.type = type;
                this.deserializer = deserializer;
                this.serializer = serializer;
            }

            /// <summary>
            /// A name of ATTITUDE with msgid 30 formats as "ATTITUDE - 30".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1}", name, msgid);
            }
        }
    }
}
