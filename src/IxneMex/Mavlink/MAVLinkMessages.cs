using System;
using System.Runtime.InteropServices;

namespace IxneMex.Mavlink
{
    public partial class MAVLink
    {
        /// <summary>
        /// Standard messages missing from MAVLink.cs. As there, fields are in wire order: the base
        /// fields by size, then the MAVLink 2 extension fields; minlength in the message table
        /// marks where the base ends.
        /// </summary>
        public partial class mavlink_heartbeat_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.HEARTBEAT;
            public uint custom_mode;
            public MAV_TYPE type;
            public MAV_AUTOPILOT autopilot;
            public MAV_MODE_FLAG base_mode;
            public MAV_STATE system_status;
            public byte mavlink_version;
        }

        public partial class mavlink_global_position_int_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.GLOBAL_POSITION_INT;
            public uint time_boot_ms;
            public int lat;
            public int lon;
            public int alt;
            public int relative_alt;
            public short vx;
            public short vy;
            public short vz;
            public ushort hdg;
        }

        public partial class mavlink_servo_output_raw_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.SERVO_OUTPUT_RAW;
            public uint time_usec;
            public ushort servo1_raw;
            public ushort servo2_raw;
            public ushort servo3_raw;
            public ushort servo4_raw;
            public ushort servo5_raw;
            public ushort servo6_raw;
            public ushort servo7_raw;
            public ushort servo8_raw;
            public byte port;
            public ushort servo9_raw;
            public ushort servo10_raw;
            public ushort servo11_raw;
            public ushort servo12_raw;
            public ushort servo13_raw;
            public ushort servo14_raw;
            public ushort servo15_raw;
            public ushort servo16_raw;
        }

        public partial class mavlink_mission_request_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_REQUEST;
            public ushort seq;
            public byte target_system;
            public byte target_component;
            public byte mission_type;
        }

        public partial class mavlink_mission_request_list_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_REQUEST_LIST;
            public byte target_system;
            public byte target_component;
            public byte mission_type;
        }

        public partial class mavlink_mission_count_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_COUNT;
            public ushort count;
            public byte target_system;
            public byte target_component;
            public byte mission_type;
            public uint opaque_id;
        }

        public partial class mavlink_mission_item_reached_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_ITEM_REACHED;
            public ushort seq;
        }

        public partial class mavlink_mission_ack_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_ACK;
            public byte target_system;
            public byte target_component;
            public MAV_MISSION_RESULT type;
            public byte mission_type;
            public uint opaque_id;
        }

        public partial class mavlink_mission_request_int_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_REQUEST_INT;
            public ushort seq;
            public byte target_system;
            public byte target_component;
            public byte mission_type;
        }

        public partial class mavlink_mission_item_int_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MISSION_ITEM_INT;
            public float param1;
            public float param2;
            public float param3;
            public float param4;
            public int x;
            public int y;
            public float z;
            public ushort seq;
            public MAV_CMD command;
            public byte target_system;
            public byte target_component;
            public byte frame;
            public byte current;
            public byte autocontinue;
            public byte mission_type;
        }

        public partial class mavlink_vfr_hud_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.VFR_HUD;
            public float airspeed;
            public float groundspeed;
            public float alt;
            public float climb;
            public short heading;
            public ushort throttle;
        }

        public partial class mavlink_command_long_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.COMMAND_LONG;
            public float param1;
            public float param2;
            public float param3;
            public float param4;
            public float param5;
            public float param6;
            public float param7;
            public MAV_CMD command;
            public byte target_system;
            public byte target_component;
            public byte confirmation;
        }

        public partial class mavlink_command_ack_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.COMMAND_ACK;
            public MAV_CMD command;
            public MAV_RESULT result;
            public byte progress;
            public int result_param2;
            public byte target_system;
            public byte target_component;
        }

        public partial class mavlink_battery_status_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.BATTERY_STATUS;
            public int current_consumed;
            public int energy_consumed;
            public short temperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ushort[] voltages;
            public short current_battery;
            public byte id;
            public byte battery_function;
            public byte type;
            public sbyte battery_remaining;
            public int time_remaining;
            public byte charge_state;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] voltages_ext;
            public byte mode;
            public uint fault_bitmask;
        }

        public partial class mavlink_rangefinder_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.RANGEFINDER;
            public float distance;
            public float voltage;
        }

        public partial class mavlink_camera_feedback_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.CAMERA_FEEDBACK;
            public ulong time_usec;
            public int lat;
            public int lng;
            public float alt_msl;
            public float alt_rel;
            public float roll;
            public float pitch;
            public float yaw;
            public float foc_len;
            public ushort img_idx;
            public byte target_system;
            public byte cam_idx;
            public byte flags;
            public ushort completed_captures;
        }

        public partial class mavlink_rpm_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.RPM;
            public float rpm1;
            public float rpm2;
        }

        public partial class mavlink_home_position_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.HOME_POSITION;
            public int latitude;
            public int longitude;
            public int altitude;
            public float x;
            public float y;
            public float z;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] q;
            public float approach_x;
            public float approach_y;
            public float approach_z;
            public ulong time_usec;
        }

        public partial class mavlink_v2_extension_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.V2_EXTENSION;
            public ushort message_type;
            public byte target_network;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 249)]
            public byte[] payload;
        }

        public partial class mavlink_statustext_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.STATUSTEXT;
            public MAV_SEVERITY severity;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string text;
            public ushort id;
            public byte chunk_seq;
        }

        public partial class mavlink_mount_orientation_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.MOUNT_ORIENTATION;
            public uint time_boot_ms;
            public float roll;
            public float pitch;
            public float yaw;
            public float yaw_absolute;
        }

        public partial class mavlink_video_stream_information_t
        {
            public uint MsgID => (uint)MAVLINK_MSG_ID.VIDEO_STREAM_INFORMATION;
            public float framerate;
            public uint bitrate;
            public VIDEO_STREAM_STATUS_FLAGS flags;
            public ushort resolution_h;
            public ushort resolution_v;
            public ushort rotation;
            public ushort hfov;
            public byte stream_id;
            public byte count;
            public VIDEO_STREAM_TYPE type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)]
            public byte[] uri;
            public byte encoding;
        }

        // MsgID for the records declared in MAVLink.cs.
        public partial class mavlink_taldalix_command_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_COMMAND; }
        public partial class mavlink_taldalix_comm_group_configuration_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_COMM_GROUP_CONFIGURATION; }
        public partial class mavlink_taldalix_param_request_read_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_REQUEST_READ; }
        public partial class mavlink_taldalix_message_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_MESSAGE; }
        public partial class mavlink_taldalix_mission_transfer_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_MISSION_TRANSFER; }
        public partial class mavlink_taldalix_comm_registration_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_COMM_REGISTRATION; }
        public partial class mavlink_taldalix_state_copter_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_COPTER; }
        public partial class mavlink_taldalix_state_rover_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_ROVER; }
        public partial class mavlink_taldalix_state_plane_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_PLANE; }
        public partial class mavlink_taldalix_state_relay_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_RELAY; }
        public partial class mavlink_taldalix_state_beacon_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_BEACON; }
        public partial class mavlink_taldalix_state_weatherpak_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_WEATHERPAK; }
        public partial class mavlink_taldalix_state_frnd_compact_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_STATE_FRND_COMPACT; }
        public partial class mavlink_taldalix_param_copter_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_COPTER; }
        public partial class mavlink_taldalix_param_rover_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_ROVER; }
        public partial class mavlink_taldalix_param_plane_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_PLANE; }
        public partial class mavlink_taldalix_param_relay_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_RELAY; }
        public partial class mavlink_taldalix_param_beacon_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_BEACON; }
        public partial class mavlink_taldalix_param_weatherpak_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_WEATHERPAK; }
        public partial class mavlink_taldalix_param_sensor_priverio_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_PRIVERIO; }
        public partial class mavlink_taldalix_param_sensor_camera_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERA; }
        public partial class mavlink_taldalix_param_sensor_gripper_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_GRIPPER; }
        public partial class mavlink_taldalix_param_sensor_issms_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_ISSMS; }
        public partial class mavlink_taldalix_sensor_battery_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_BATTERY; }
        public partial class mavlink_taldalix_sensor_flow_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_FLOW; }
        public partial class mavlink_taldalix_sensor_switch_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_SWITCH; }
        public partial class mavlink_taldalix_sensor_ac_current_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_AC_CURRENT; }
        public partial class mavlink_taldalix_sensor_dc_current_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_DC_CURRENT; }
        public partial class mavlink_taldalix_sensor_waes_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_WAES; }
        public partial class mavlink_taldalix_sensor_camera_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERA; }
        public partial class mavlink_taldalix_sensor_priverio_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_PRIVERIO; }
        public partial class mavlink_taldalix_sensor_gripper_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_GRIPPER; }
        public partial class mavlink_taldalix_sensor_issms_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_ISSMS; }
        public partial class mavlink_taldalix_param_sensor_switch_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SWITCH; }
        public partial class mavlink_taldalix_param_sensor_flow_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_FLOW; }
        public partial class mavlink_taldalix_param_sensor_battery_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_BATTERY; }
        public partial class mavlink_taldalix_param_sensor_waes_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_WAES; }
        public partial class mavlink_taldalix_param_sensor_ac_current_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_AC_CURRENT; }
        public partial class mavlink_taldalix_param_sensor_dc_current_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_DC_CURRENT; }
        public partial class mavlink_taldalix_sensor_radeye_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_RADEYE; }
        public partial class mavlink_taldalix_param_sensor_radeye_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_RADEYE; }
        public partial class mavlink_taldalix_sensor_kromek_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_KROMEK; }
        public partial class mavlink_taldalix_param_sensor_kromek_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_KROMEK; }
        public partial class mavlink_taldalix_sensor_temp_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_TEMP; }
        public partial class mavlink_taldalix_param_sensor_temp_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_TEMP; }
        public partial class mavlink_taldalix_sensor_gammatracer_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_GAMMATRACER; }
        public partial class mavlink_taldalix_sensor_cameragimbal_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERAGIMBAL; }
        public partial class mavlink_taldalix_param_sensor_cameragimbal_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERAGIMBAL; }
        public partial class mavlink_taldalix_sensor_supervolo_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_SUPERVOLO; }
        public partial class mavlink_taldalix_param_sensor_supervolo_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SUPERVOLO; }
        public partial class mavlink_taldalix_sensor_silvusradio_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_SILVUSRADIO; }
        public partial class mavlink_taldalix_param_sensor_silvusradio_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SILVUSRADIO; }
        public partial class mavlink_taldalix_sensor_cstar_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_SENSOR_CSTAR; }
        public partial class mavlink_taldalix_param_sensor_cstar_t { public uint MsgID => (uint)MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CSTAR; }
        public partial class mavlink_sys_status_t { public uint MsgID => (uint)MAVLINK_MSG_ID.SYS_STATUS; }
        public partial class mavlink_system_time_t { public uint MsgID => (uint)MAVLINK_MSG_ID.SYSTEM_TIME; }
        public partial class mavlink_ping_t { public uint MsgID => (uint)MAVLINK_MSG_ID.PING; }
        public partial class mavlink_change_operator_control_t { public uint MsgID => (uint)MAVLINK_MSG_ID.CHANGE_OPERATOR_CONTROL; }
        public partial class mavlink_change_operator_control_ack_t { public uint MsgID => (uint)MAVLINK_MSG_ID.CHANGE_OPERATOR_CONTROL_ACK; }
        public partial class mavlink_auth_key_t { public uint MsgID => (uint)MAVLINK_MSG_ID.AUTH_KEY; }
        public partial class mavlink_set_mode_t { public uint MsgID => (uint)MAVLINK_MSG_ID.SET_MODE; }
        public partial class mavlink_param_request_read_t { public uint MsgID => (uint)MAVLINK_MSG_ID.PARAM_REQUEST_READ; }
        public partial class mavlink_param_request_list_t { public uint MsgID => (uint)MAVLINK_MSG_ID.PARAM_REQUEST_LIST; }
        public partial class mavlink_param_value_t { public uint MsgID => (uint)MAVLINK_MSG_ID.PARAM_VALUE; }
        public partial class mavlink_param_set_t { public uint MsgID => (uint)MAVLINK_MSG_ID.PARAM_SET; }
        public partial class mavlink_gps_raw_int_t { public uint MsgID => (uint)MAVLINK_MSG_ID.GPS_RAW_INT; }
        public partial class mavlink_gps_status_t { public uint MsgID => (uint)MAVLINK_MSG_ID.GPS_STATUS; }
        public partial class mavlink_scaled_imu_t { public uint MsgID => (uint)MAVLINK_MSG_ID.SCALED_IMU; }
        public partial class mavlink_raw_imu_t { public uint MsgID => (uint)MAVLINK_MSG_ID.RAW_IMU; }
        public partial class mavlink_raw_pressure_t { public uint MsgID => (uint)MAVLINK_MSG_ID.RAW_PRESSURE; }
        public partial class mavlink_scaled_pressure_t { public uint MsgID => (uint)MAVLINK_MSG_ID.SCALED_PRESSURE; }
        public partial class mavlink_attitude_t { public uint MsgID => (uint)MAVLINK_MSG_ID.ATTITUDE; }
    }
}
