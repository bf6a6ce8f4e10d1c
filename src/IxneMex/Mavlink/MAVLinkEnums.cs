using System;

namespace IxneMex.Mavlink
{
    public partial class MAVLink
    {
        /// <summary>
        /// Standard ids are those of the MAVLink definition. The taldalix messages take the block
        /// from 100000 up, one id per record in the order MAVLink.cs declares them; ids above 65535
        /// only fit a MAVLink 2 frame.
        /// </summary>
        public enum MAVLINK_MSG_ID : uint
        {
            HEARTBEAT = 0,
            SYS_STATUS = 1,
            SYSTEM_TIME = 2,
            PING = 4,
            CHANGE_OPERATOR_CONTROL = 5,
            CHANGE_OPERATOR_CONTROL_ACK = 6,
            AUTH_KEY = 7,
            SET_MODE = 11,
            PARAM_REQUEST_READ = 20,
            PARAM_REQUEST_LIST = 21,
            PARAM_VALUE = 22,
            PARAM_SET = 23,
            GPS_RAW_INT = 24,
            GPS_STATUS = 25,
            SCALED_IMU = 26,
            RAW_IMU = 27,
            RAW_PRESSURE = 28,
            SCALED_PRESSURE = 29,
            ATTITUDE = 30,
            GLOBAL_POSITION_INT = 33,
            SERVO_OUTPUT_RAW = 36,
            MISSION_REQUEST = 40,
            MISSION_REQUEST_LIST = 43,
            MISSION_COUNT = 44,
            MISSION_ITEM_REACHED = 46,
            MISSION_ACK = 47,
            MISSION_REQUEST_INT = 51,
            MISSION_ITEM_INT = 73,
            VFR_HUD = 74,
            COMMAND_LONG = 76,
            COMMAND_ACK = 77,
            BATTERY_STATUS = 147,
            RANGEFINDER = 173,
            CAMERA_FEEDBACK = 180,
            RPM = 226,
            HOME_POSITION = 242,
            V2_EXTENSION = 248,
            STATUSTEXT = 253,
            MOUNT_ORIENTATION = 265,
            VIDEO_STREAM_INFORMATION = 269,
            TALDALIX_COMMAND = 100000,
            TALDALIX_COMM_GROUP_CONFIGURATION = 100001,
            TALDALIX_PARAM_REQUEST_READ = 100002,
            TALDALIX_MESSAGE = 100003,
            TALDALIX_MISSION_TRANSFER = 100004,
            TALDALIX_COMM_REGISTRATION = 100005,
            TALDALIX_STATE_COPTER = 100006,
            TALDALIX_STATE_ROVER = 100007,
            TALDALIX_STATE_PLANE = 100008,
            TALDALIX_STATE_RELAY = 100009,
            TALDALIX_STATE_BEACON = 100010,
            TALDALIX_STATE_WEATHERPAK = 100011,
            TALDALIX_STATE_FRND_COMPACT = 100012,
            TALDALIX_PARAM_COPTER = 100013,
            TALDALIX_PARAM_ROVER = 100014,
            TALDALIX_PARAM_PLANE = 100015,
            TALDALIX_PARAM_RELAY = 100016,
            TALDALIX_PARAM_BEACON = 100017,
            TALDALIX_PARAM_WEATHERPAK = 100018,
            TALDALIX_PARAM_SENSOR_PRIVERIO = 100019,
            TALDALIX_PARAM_SENSOR_CAMERA = 100020,
            TALDALIX_PARAM_SENSOR_GRIPPER = 100021,
            TALDALIX_PARAM_SENSOR_ISSMS = 100022,
            TALDALIX_SENSOR_BATTERY = 100023,
            TALDALIX_SENSOR_FLOW = 100024,
            TALDALIX_SENSOR_SWITCH = 100025,
            TALDALIX_SENSOR_AC_CURRENT = 100026,
            TALDALIX_SENSOR_DC_CURRENT = 100027,
            TALDALIX_SENSOR_WAES = 100028,
            TALDALIX_SENSOR_CAMERA = 100029,
            TALDALIX_SENSOR_PRIVERIO = 100030,
            TALDALIX_SENSOR_GRIPPER = 100031,
            TALDALIX_SENSOR_ISSMS = 100032,
            TALDALIX_PARAM_SENSOR_SWITCH = 100033,
            TALDALIX_PARAM_SENSOR_FLOW = 100034,
            TALDALIX_PARAM_SENSOR_BATTERY = 100035,
            TALDALIX_PARAM_SENSOR_WAES = 100036,
            TALDALIX_PARAM_SENSOR_AC_CURRENT = 100037,
            TALDALIX_PARAM_SENSOR_DC_CURRENT = 100038,
            TALDALIX_SENSOR_RADEYE = 100039,
            TALDALIX_PARAM_SENSOR_RADEYE = 100040,
            TALDALIX_SENSOR_KROMEK = 100041,
            TALDALIX_PARAM_SENSOR_KROMEK = 100042,
            TALDALIX_SENSOR_TEMP = 100043,
            TALDALIX_PARAM_SENSOR_TEMP = 100044,
            TALDALIX_SENSOR_GAMMATRACER = 100045,
            TALDALIX_SENSOR_CAMERAGIMBAL = 100046,
            TALDALIX_PARAM_SENSOR_CAMERAGIMBAL = 100047,
            TALDALIX_SENSOR_SUPERVOLO = 100048,
            TALDALIX_PARAM_SENSOR_SUPERVOLO = 100049,
            TALDALIX_SENSOR_SILVUSRADIO = 100050,
            TALDALIX_PARAM_SENSOR_SILVUSRADIO = 100051,
            TALDALIX_SENSOR_CSTAR = 100052,
            TALDALIX_PARAM_SENSOR_CSTAR = 100053
        }

        public enum MAV_TYPE : byte
        {
            GENERIC = 0,
            FIXED_WING = 1,
            QUADROTOR = 2,
            COAXIAL = 3,
            HELICOPTER = 4,
            ANTENNA_TRACKER = 5,
            GCS = 6,
            AIRSHIP = 7,
            FREE_BALLOON = 8,
            ROCKET = 9,
            GROUND_ROVER = 10,
            SURFACE_BOAT = 11,
            SUBMARINE = 12,
            HEXAROTOR = 13,
            OCTOROTOR = 14,
            TRICOPTER = 15,
            FLAPPING_WING = 16,
            KITE = 17,
            ONBOARD_CONTROLLER = 18,
            VTOL_TAILSITTER_DUOROTOR = 19,
            VTOL_TAILSITTER_QUADROTOR = 20,
            VTOL_TILTROTOR = 21,
            VTOL_FIXEDROTOR = 22,
            VTOL_TAILSITTER = 23,
            VTOL_TILTWING = 24,
            VTOL_RESERVED5 = 25,
            GIMBAL = 26,
            ADSB = 27,
            PARAFOIL = 28,
            DODECAROTOR = 29,
            CAMERA = 30,
            CHARGING_STATION = 31,
            FLARM = 32,
            SERVO = 33,
            ODID = 34,
            DECAROTOR = 35,
            BATTERY = 36,
            PARACHUTE = 37,
            LOG = 38,
            OSD = 39,
            IMU = 40,
            GPS = 41,
            WINCH = 42,
        }

        public enum MAV_AUTOPILOT : byte
        {
            GENERIC = 0,
            RESERVED = 1,
            SLUGS = 2,
            ARDUPILOTMEGA = 3,
            OPENPILOT = 4,
            GENERIC_WAYPOINTS_ONLY = 5,
            GENERIC_WAYPOINTS_AND_SIMPLE_NAVIGATION_ONLY = 6,
            GENERIC_MISSION_FULL = 7,
            INVALID = 8,
            PPZ = 9,
            UDB = 10,
            FP = 11,
            PX4 = 12,
            SMACCMPILOT = 13,
            AUTOQUAD = 14,
            ARMAZILA = 15,
            AEROB = 16,
            ASLUAV = 17,
            SMARTAP = 18,
            AIRRAILS = 19,
            REFLEX = 20,
        }

        [Flags]
        public enum MAV_MODE_FLAG : byte
        {
            CUSTOM_MODE_ENABLED = 1,
            TEST_ENABLED = 2,
            AUTO_ENABLED = 4,
            GUIDED_ENABLED = 8,
            STABILIZE_ENABLED = 16,
            HIL_ENABLED = 32,
            MANUAL_INPUT_ENABLED = 64,
            SAFETY_ARMED = 128,
        }

        public enum MAV_MODE : byte
        {
            PREFLIGHT = 0,
            MANUAL_DISARMED = 64,
            TEST_DISARMED = 66,
            STABILIZE_DISARMED = 80,
            GUIDED_DISARMED = 88,
            AUTO_DISARMED = 92,
            MANUAL_ARMED = 192,
            TEST_ARMED = 194,
            STABILIZE_ARMED = 208,
            GUIDED_ARMED = 216,
            AUTO_ARMED = 220,
        }

        public enum MAV_STATE : byte
        {
            UNINIT = 0,
            BOOT = 1,
            CALIBRATING = 2,
            STANDBY = 3,
            ACTIVE = 4,
            CRITICAL = 5,
            EMERGENCY = 6,
            POWEROFF = 7,
            FLIGHT_TERMINATION = 8,
        }

        public enum MAV_SEVERITY : byte
        {
            EMERGENCY = 0,
            ALERT = 1,
            CRITICAL = 2,
            ERROR = 3,
            WARNING = 4,
            NOTICE = 5,
            INFO = 6,
            DEBUG = 7,
        }

        public enum MAV_RESULT : byte
        {
            ACCEPTED = 0,
            TEMPORARILY_REJECTED = 1,
            DENIED = 2,
            UNSUPPORTED = 3,
            FAILED = 4,
            IN_PROGRESS = 5,
            CANCELLED = 6,
        }

        public enum MAV_CMD : ushort
        {
            NAV_WAYPOINT = 16,
            NAV_LOITER_UNLIM = 17,
            NAV_RETURN_TO_LAUNCH = 20,
            NAV_LAND = 21,
            NAV_TAKEOFF = 22,
            DO_SET_MODE = 176,
            DO_CHANGE_SPEED = 178,
            DO_SET_SERVO = 183,
            DO_SET_ROI_LOCATION = 195,
            DO_SET_ROI_NONE = 197,
            DO_DIGICAM_CONTROL = 203,
            COMPONENT_ARM_DISARM = 400,
            SET_MESSAGE_INTERVAL = 511,
            REQUEST_MESSAGE = 512,
        }

        public enum MAV_MISSION_RESULT : byte
        {
            MAV_MISSION_ACCEPTED = 0,
            MAV_MISSION_ERROR = 1,
            MAV_MISSION_UNSUPPORTED_FRAME = 2,
            MAV_MISSION_UNSUPPORTED = 3,
            MAV_MISSION_NO_SPACE = 4,
            MAV_MISSION_INVALID = 5,
            MAV_MISSION_INVALID_PARAM1 = 6,
            MAV_MISSION_INVALID_PARAM2 = 7,
            MAV_MISSION_INVALID_PARAM3 = 8,
            MAV_MISSION_INVALID_PARAM4 = 9,
            MAV_MISSION_INVALID_PARAM5_X = 10,
            MAV_MISSION_INVALID_PARAM6_Y = 11,
            MAV_MISSION_INVALID_PARAM7 = 12,
            MAV_MISSION_INVALID_SEQUENCE = 13,
            MAV_MISSION_DENIED = 14,
            MAV_MISSION_OPERATION_CANCELLED = 15,
        }

        public enum MAV_PARAM_TYPE : byte
        {
            UINT8 = 1,
            INT8 = 2,
            UINT16 = 3,
            INT16 = 4,
            UINT32 = 5,
            INT32 = 6,
            UINT64 = 7,
            INT64 = 8,
            REAL32 = 9,
            REAL64 = 10,
        }

        public enum MAV_MOUNT_MODE : byte
        {
            RETRACT = 0,
            NEUTRAL = 1,
            MAVLINK_TARGETING = 2,
            RC_TARGETING = 3,
            GPS_POINT = 4,
            SYSID_TARGET = 5,
            HOME_LOCATION = 6,
        }

        public enum GPS_FIX_TYPE : byte
        {
            NO_GPS = 0,
            NO_FIX = 1,
            _2D_FIX = 2,
            _3D_FIX = 3,
            DGPS = 4,
            RTK_FLOAT = 5,
            RTK_FIXED = 6,
            STATIC = 7,
            PPP = 8,
        }

        [Flags]
        public enum EKF_STATUS_FLAGS : ushort
        {
            EKF_ATTITUDE = 1,
            EKF_VELOCITY_HORIZ = 2,
            EKF_VELOCITY_VERT = 4,
            EKF_POS_HORIZ_REL = 8,
            EKF_POS_HORIZ_ABS = 16,
            EKF_POS_VERT_ABS = 32,
            EKF_POS_VERT_AGL = 64,
            EKF_CONST_POS_MODE = 128,
            EKF_PRED_POS_HORIZ_REL = 256,
            EKF_PRED_POS_HORIZ_ABS = 512,
            EKF_UNINITIALIZED = 1024,
        }

        [Flags]
        public enum MAV_SYS_STATUS_SENSOR : uint
        {
            _3D_GYRO = 1,
            _3D_ACCEL = 2,
            _3D_MAG = 4,
            ABSOLUTE_PRESSURE = 8,
            DIFFERENTIAL_PRESSURE = 16,
            GPS = 32,
            OPTICAL_FLOW = 64,
            VISION_POSITION = 128,
            LASER_POSITION = 256,
            EXTERNAL_GROUND_TRUTH = 512,
            ANGULAR_RATE_CONTROL = 1024,
            ATTITUDE_STABILIZATION = 2048,
            YAW_POSITION = 4096,
            Z_ALTITUDE_CONTROL = 8192,
            XY_POSITION_CONTROL = 16384,
            MOTOR_OUTPUTS = 32768,
            RC_RECEIVER = 65536,
            _3D_GYRO2 = 131072,
            _3D_ACCEL2 = 262144,
            _3D_MAG2 = 524288,
            GEOFENCE = 1048576,
            AHRS = 2097152,
            TERRAIN = 4194304,
            REVERSE_MOTOR = 8388608,
            LOGGING = 16777216,
            BATTERY = 33554432,
            PROXIMITY = 67108864,
            SATCOM = 134217728,
            PREARM_CHECK = 268435456,
            OBSTACLE_AVOIDANCE = 536870912,
            PROPULSION = 1073741824,
            EXTENSION_USED = 2147483648,
        }

        [Flags]
        public enum VIDEO_STREAM_STATUS_FLAGS : ushort
        {
            RUNNING = 1,
            THERMAL = 2,
        }

        public enum VIDEO_STREAM_TYPE : byte
        {
            RTSP = 0,
            RTPUDP = 1,
            TCP_MPEG = 2,
            MPEG_TS_H264 = 3,
        }

        // The enums below belong to the taldalix dialect; their values are this project's own.

        public enum TALDALIX_CMD : ushort
        {
            SET_INTERVAL = 1,
            IDENTIFY = 2,
            SET_COMPASS_DEC = 3,
            SET_CAMERAGIMBAL_MODE = 4,
            SET_CAMERAGIMBAL_VIDEO = 5,
            SET_CAMERAGIMBAL_POSITION = 6,
            SET_CAMERAGIMBAL_RECORD = 7,
            SENSOR_CMD = 8,
        }

        [Flags]
        public enum TALDALIX_SENSOR_FLAG : byte
        {
            AUTOGROUP = 1,
            COMMUNICATING = 2,
            INITIALIZED = 4,
            VERIFIED_CLOSED = 8,
            PINS_POSITIVE = 16,
        }

        [Flags]
        public enum ASSET_STATE_FLAG : byte
        {
        }

        /// <summary>
        /// Negative values are meaningful: the state serializers write this as a signed byte.
        /// </summary>
        public enum COMM_INTERFACE : sbyte
        {
            NONE = -1,
            LOS = 0,
            CELLULAR = 1,
            SATELLITE = 2,
        }

        public enum GPS_STATE : byte
        {
        }

        public enum INFRASTRUCTURE_TYPES
        {
            UNKNOWN = 0,
            UTILITY_POLE = 1,
            SUBSTATION = 2,
        }

        [Flags]
        public enum SENSOR_CAMERA_FLAG : byte
        {
            PAN = 1,
            ZOOM = 2,
        }

        /// <summary>
        /// SET_CAMERAGIMBAL_MODE casts the command's param1 straight to this, so the server sends
        /// these values.
        /// </summary>
        public enum SENSOR_CAMERAGIMBAL_MODE_FLAG : byte
        {
            SENSOR_CAMERAGIMBAL_MODE_STOWED = 0,
            SENSOR_CAMERAGIMBAL_MODE_FORWARD = 1,
            SENSOR_CAMERAGIMBAL_MODE_NADIR = 2,
            SENSOR_CAMERAGIMBAL_MODE_MANUAL = 3,
            SENSOR_CAMERAGIMBAL_MODE_GRR = 4,
            SENSOR_CAMERAGIMBAL_MODE_PTC = 5,
        }

        public enum SENSOR_CAMERAGIMBAL_VIDEO_FLAG : byte
        {
            SENSOR_CAMERAGIMBAL_VIDEO_EO = 0,
            SENSOR_CAMERAGIMBAL_VIDEO_THERMAL = 1,
            SENSOR_CAMERAGIMBAL_VIDEO_PIP = 2,
        }

        public enum SENSOR_CSTAR_STATUS : byte
        {
        }
    }
}
