/*
 * Keeps the vehicle's side of the link: the newest FMU message of each payload type for one system
 * id, plus a cache of selected ArduPilot parameters. It builds the server's state and parameter
 * messages from these by reflection. ArcCopter, ArcRover and ArcPlane differ only in message ids,
 * payload types and the field-to-parameter map. process_apm_message fills the caches, and
 * MavLinkInitiated asks the FMU for the mapped parameters. process_param_message pushes the
 * server's changed values to the FMU and answers with get_param_message. The lock on messages
 * guards both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;

namespace miriRel
{
    ///
    /// The vehicle behind the FMU: keeps its latest MAVLink messages and parameters, reports them to
    /// the TaldaLix server and passes the server's parameter changes to the FMU.
    ///
    public abstract class ArcSystem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public int system_id;
        public MAV_TYPE system_type;

        internal Taldalix taldalix;
        internal ArcSoft arcsoft;

        /// <summary>
        /// Keyed by the payload's runtime type, so a newer message of a type replaces the older
        /// one.
        /// </summary>
        private readonly Dictionary<Type, object> messages = new Dictionary<Type, object>();
        /// FMU parameter values by ArduPilot name, as last reported by the FMU or last set.
        private readonly Dictionary<string, float> apm_params = new Dictionary<string, float>();
        /// <summary>
        /// Changed only through Interlocked.Increment, so concurrent state builds get distinct
        /// numbers; the first state message carries 1.
        /// </summary>
        private long state_sequence = 0;

        private readonly MAVLINK_MSG_ID state_msgid, param_msgid;
        private readonly Type state_type, param_type;
        /// Field of the TALDALIX_PARAM_* message -> ArduPilot parameter and scale (field = value * scale).
        private readonly Dictionary<string, (string name, double scale)> param_map;

        /// <summary>
        /// system_id is taken from the first message before that message goes through
        /// process_apm_message, whose id check then lets it in and stores it.
        /// </summary>
        protected ArcSystem(TaldalixMessage msg, Taldalix _taldalix, ArcSoft _arcsoft, MAVLINK_MSG_ID stateId, Type stateType,
            MAVLINK_MSG_ID paramId, Type paramType, Dictionary<string, (string name, double scale)> paramMap)
        {
            taldalix = _taldalix;
            arcsoft = _arcsoft;
            state_msgid = stateId;
            state_type = stateType;
            param_msgid = paramId;
            param_type = paramType;
            param_map = paramMap;
            system_id = msg.system_id;
            process_apm_message(msg);
        }

        /// The latest FMU message of that type, or null.
        public object get_message(Type messageType)
        {
            lock (messages) {
                return messages.TryGetValue(messageType, out object m) ? m : null;
            }
        }

        public void process_apm_message(TaldalixMessage msg)
        {
            // Messages without a payload or from another system id are dropped.
            if (msg?.payload == null || msg.system_id != system_id)
                return;
            lock (messages) {
                messages[msg.payload.GetType()] = msg.payload;
                // Every PARAM_VALUE is kept as the latest message of its type, but only names in
                // param_map reach apm_params; names are compared exactly.
                if (msg.payload is mavlink_param_value_t pv && param_map.Values.Any(p => p.name == pv.param_id))
                    apm_params[pv.param_id] = pv.param_value;
            }
        }

        /// Asks the FMU for the parameters the server's parameter message carries.
        public void MavLinkInitiated()
        {
            // Sends one PARAM_REQUEST_READ per mapped parameter; param_index -1 asks the FMU to
            // find it by name. The PARAM_VALUE replies come back through process_apm_message and
            // fill apm_params.
            foreach (var p in param_map.Values) {
                taldalix.SendToAPM(MAVLINK_MSG_ID.PARAM_REQUEST_READ, new mavlink_param_request_read_t() {
                    param_index = -1, param_id = p.name, target_system = (byte)system_id, target_component = 0
                });
            }
        }

        public void set_parameter(string name, float value, MAV_PARAM_TYPE type)
        {
            log.Info("PARAM_SET {0}={1} to the FMU", name, value);
            lock (messages) {
                // The cache takes the new value before the FMU confirms it, so the next parameter
                // message already reports it; a later PARAM_VALUE from the FMU overwrites it.
                apm_params[name] = value;
            }
            taldalix.SendToAPM(MAVLINK_MSG_ID.PARAM_SET, new mavlink_param_set_t() {
                param_id = name, param_value = value, param_type = type, target_system = (byte)system_id, target_component = 0
            });
        }

        public void gripper_grab()
        {
            send_gripper(1);
        }

        public void gripper_release()
        {
            send_gripper(0);
        }

        /// MAV_CMD_DO_GRIPPER (211) for gripper 1: param2 1 grabs, 0 releases.
        private void send_gripper(float action)
        {
            taldalix.SendToAPM(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t() {
                command = (MAV_CMD)211, param1 = 1, param2 = action, target_system = (byte)system_id, target_component = 0
            });
        }

        public void process_param_request(TaldalixMessage msg)
        {
            // Answers with the cached values only; a parameter the FMU has not reported keeps its
            // field's default in the reply.
            send_to_server(get_param_message());
        }

        /// Sends each value that differs (in the message's units) from the one the FMU reported to the FMU, then
        /// answers with the new values.
        public void process_param_message(TaldalixMessage msg)
        {
            foreach (var p in param_map) {
                // Each param_map key must name a public field of the incoming payload; its value
                // becomes a double in message units for the comparison below.
                double field = Convert.ToDouble(msg.payload.GetType().GetField(p.Key).GetValue(msg.payload));
                bool known;
                float current;
                lock (messages) {
                    known = apm_params.TryGetValue(p.Value.name, out current);
                }
                // A parameter the FMU has not reported yet is skipped, not set, so the server's
                // value for it is dropped until a later parameter message.
                if (!known)
                    log.Warn("{0} not reported by the FMU yet, not set", p.Value.name);
                else if (Math.Round(current * p.Value.scale) != field)
                    set_parameter(p.Value.name, (float)(field / p.Value.scale), MAV_PARAM_TYPE.REAL32);
            }
            // The reply goes out even when nothing changed; the values just set are already in the
            // cache.
            send_to_server(get_param_message());
        }

        private TaldalixMessage get_param_message()
        {
            // A fresh payload of the subclass's parameter type; fields not given a value below
            // keep their defaults.
            object param = Activator.CreateInstance(param_type);
            var values = new Dictionary<string, object> {
                ["command_sequence"] = arcsoft.command_sequence,
                ["target_system"] = taldalix.MySysID
            };
            lock (messages) {
                // Each cached value is scaled into message units and rounded; for a rover,
                // WP_RADIUS 2.5 times 100 gives 250.
                foreach (var p in param_map)
                    if (apm_params.TryGetValue(p.Value.name, out float v))
                        values[p.Key] = Math.Round(v * p.Value.scale);
            }
            set_fields(param, values);
            return new TaldalixMessage() { system_id = (byte)taldalix.MySysID, component_id = 0, payload = param, message_id = (uint)param_msgid };
        }

        /// Hash of the values the parameter message carries, so the server sees when its copy is stale.
        private byte[] param_hash()
        {
            // The hash is taken from the converted payload, so it covers exactly the values a
            // parameter message would carry.
            object param = get_param_message().payload;
            var values = param_map.Keys.ToDictionary(k => k, k => param.GetType().GetField(k).GetValue(param));
            // Adding the message id name makes equal values under different vehicle kinds hash
            // differently.
            values.Add("mavpackettype", param_msgid.ToString());
            return TaldalixParams.ArcParameters.hashParameter(values);
        }

        /// TALDALIX_STATE_COPTER/_ROVER/_PLANE from the latest FMU messages, the goal and the mission.
        public TaldalixMessage get_state_message()
        {
            var heartbeat = get_message(typeof(mavlink_heartbeat_t)) as mavlink_heartbeat_t;
            var position = get_message(typeof(mavlink_global_position_int_t)) as mavlink_global_position_int_t;
            var gps = get_message(typeof(mavlink_gps_raw_int_t)) as mavlink_gps_raw_int_t;
            var hud = get_message(typeof(mavlink_vfr_hud_t)) as mavlink_vfr_hud_t;
            var attitude = get_message(typeof(mavlink_attitude_t)) as mavlink_attitude_t;
            var sys_status = get_message(typeof(mavlink_sys_status_t)) as mavlink_sys_status_t;
            var home = get_message(typeof(mavlink_home_position_t)) as mavlink_home_position_t;
            var range = get_message(typeof(mavlink_rangefinder_t)) as mavlink_rangefinder_t;
            // goal_engine may be null, but apm_mission_manager is used without a check and must be
            // set before a state message is built.
            GoalState goal = arcsoft.goal_engine?.goal;
            APMMissionManager apm = arcsoft.apm_mission_manager;

            var values = new Dictionary<string, object> {
                ["state_sequence"] = Interlocked.Increment(ref state_sequence),
                ["time_usec"] = Utils.epoch_usec(),
                ["command_sequence"] = arcsoft.command_sequence,
                ["interval_cell"] = taldalix.cellular_state_interval,
                ["interval_sat"] = taldalix.satellite_state_interval,
                ["system_type"] = system_type,
                ["transmit_interface"] = taldalixCommMgr.GetInstance().CurrentCOMMMode,
                ["system_temperature"] = new short[6],
                ["param_hash"] = serialize_array(param_hash(), 32, 1),
                ["mission_id"] = serialize_array(arcsoft.mission_executor?.mission_id, 32, 1),
                ["mission_upload"] = (int)apm.current_state,
                ["mission_sequence"] = apm.reached_seq,
            };
            // Each group below is written only once its source message or goal exists; otherwise
            // those fields keep the new payload's defaults.
            if (goal != null) {
                values["fly"] = goal.fly ? 1 : 0;
                values["mission_active"] = goal.fly ? 1 : 0;
                // Metres to millimetres, with the cast truncating: an immediate_alt of 12.5
                // becomes 12500.
                values["immediate_altitude_ahl"] = (int)(goal.immediate_alt * 1000);
                if (goal.destination != null) {
                    values["destination_latitude"] = goal.destination.x;
                    values["destination_longitude"] = goal.destination.y;
                    values["destination_altitude_ahl"] = (int)(goal.destination.z * 1000);
                }
                if (goal.target != null) {
                    values["target_latitude"] = goal.target.lat;
                    values["target_longitude"] = goal.target.lon;
                    values["target_altitude_ahl"] = goal.target.relative_alt;
                }
            }
            if (heartbeat != null) {
                values["custom_mode"] = heartbeat.custom_mode;
                values["base_mode"] = heartbeat.base_mode;
                values["system_status"] = heartbeat.system_status;
            }
            if (position != null) {
                values["latitude"] = position.lat;
                values["longitude"] = position.lon;
                values["altitude_amsl"] = position.alt;
                values["altitude_ahl"] = position.relative_alt;
            }
            if (gps != null) {
                values["gps_fix_type"] = gps.fix_type;
                values["gps_satellites_visible"] = gps.satellites_visible;
                values["h_acc"] = gps.h_acc;
                values["v_acc"] = gps.v_acc;
                values["vel_acc"] = gps.vel_acc;
                values["hdg_acc"] = gps.hdg_acc;
            }
            if (hud != null) {
                values["groundspeed"] = hud.groundspeed;
                values["airspeed"] = hud.airspeed;
                values["heading"] = hud.heading;
            }
            if (attitude != null) {
                // Radians to hundredths of a degree: a roll of 0.5236 rad gives 0.5236 * 18000 / π
                // ≈ 3000, which is 30.00°.
                values["roll"] = (int)(attitude.roll * 18000 / Math.PI);
                values["pitch"] = (int)(attitude.pitch * 18000 / Math.PI);
            }
            if (sys_status != null) {
                values["voltage_battery"] = sys_status.voltage_battery;
                values["battery_remaining"] = sys_status.battery_remaining;
            }
            if (home != null) {
                values["home_latitude"] = home.latitude;
                values["home_longitude"] = home.longitude;
                values["home_altitude_amsl"] = home.altitude;
            }
            if (range != null) {
                // Rangefinder distance in metres becomes millimetres, so 1.25 gives 1250.
                values["altitude_agl"] = (int)(range.distance * 1000);
            }

            // The payload type is the subclass's state type; set_fields skips any key this type
            // has no field for.
            object state = Activator.CreateInstance(state_type);
            set_fields(state, values);
            return new TaldalixMessage() { system_id = (byte)taldalix.MySysID, component_id = 0, payload = state, message_id = (uint)state_msgid };
        }

        /// Sets each named field the message has, converting the value to the field's type.
        private static void set_fields(object message, Dictionary<string, object> values)
        {
            // A key with no matching public field is skipped, so one value table serves the state
            // and parameter types of every vehicle kind.
            foreach (var v in values) {
                var field = message.GetType().GetField(v.Key);
                if (field == null)
                    continue;
                // Enums are converted to their underlying type first, because Convert.ChangeType
                // cannot produce an enum. Arrays are assigned as they are and must already match
                // the field's type. Convert.ChangeType throws OverflowException when a value does
                // not fit the field.
                if (field.FieldType.IsEnum)
                    field.SetValue(message, Enum.ToObject(field.FieldType, Convert.ChangeType(v.Value, Enum.GetUnderlyingType(field.FieldType))));
                else if (field.FieldType.IsArray)
                    field.SetValue(message, v.Value);
                else
                    field.SetValue(message, Convert.ChangeType(v.Value, field.FieldType));
            }
        }

        private void send_to_server(TaldalixMessage msg)
        {
            // The message's binary form goes to the server wrapped as an arcParam comm message.
            taldalixCommMgr.GetInstance().SendToTaldalix(new taldalixMessage(commMsgTypes.arcParam) { binMsg = msg.toBytes() });
        }
    }

    /// <summary>
    /// With a scale of 1, the ArduPilot value is already in the message unit; BATT_LOW_VOLT is
    /// multiplied by 1000 to give the mV field.
    /// </summary>
    public class ArcCopter : ArcSystem
    {
        private static readonly Dictionary<string, (string name, double scale)> parameters = new Dictionary<string, (string name, double scale)> {
            ["wp_radius"] = ("WPNAV_RADIUS", 1),            // cm
            ["fs_batt_voltage"] = ("BATT_LOW_VOLT", 1000),  // mV
            ["fence_alt_max"] = ("FENCE_ALT_MAX", 1),       // m
            ["fence_radius"] = ("FENCE_RADIUS", 1),         // m
            ["rtl_alt"] = ("RTL_ALT", 1),                   // cm
            ["wpnav_speed"] = ("WPNAV_SPEED", 1),           // cm/s
            ["fs_batt_enable"] = ("BATT_FS_LOW_ACT", 1),
            ["fence_enable"] = ("FENCE_ENABLE", 1),
            ["fs_thr_enable"] = ("FS_THR_ENABLE", 1),
            ["fs_ekf_action"] = ("FS_EKF_ACTION", 1),
        };

        public ArcCopter(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft)
            : base(msg, taldalix, arcsoft, MAVLINK_MSG_ID.TALDALIX_STATE_COPTER, typeof(mavlink_taldalix_state_copter_t),
                   MAVLINK_MSG_ID.TALDALIX_PARAM_COPTER, typeof(mavlink_taldalix_param_copter_t), parameters) { }
    }

    public class ArcRover : ArcSystem
    {
        /// <summary>
        /// WP_RADIUS and WP_SPEED are scaled by 100 into the cm and cm/s fields. There are no
        /// fence_alt_max or rtl_alt entries, so no FMU value ever sets those fields.
        /// </summary>
        private static readonly Dictionary<string, (string name, double scale)> parameters = new Dictionary<string, (string name, double scale)> {
            ["wp_radius"] = ("WP_RADIUS", 100),             // cm
            ["fs_batt_voltage"] = ("BATT_LOW_VOLT", 1000),  // mV
            ["fence_radius"] = ("FENCE_RADIUS", 1),         // m
            ["wpnav_speed"] = ("WP_SPEED", 100),            // cm/s
            ["fs_batt_enable"] = ("BATT_FS_LOW_ACT", 1),
            ["fence_enable"] = ("FENCE_ENABLE", 1),
            ["fs_thr_enable"] = ("FS_THR_ENABLE", 1),
            ["fs_ekf_action"] = ("FS_EKF_ACTION", 1),
        };

        public ArcRover(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft)
            : base(msg, taldalix, arcsoft, MAVLINK_MSG_ID.TALDALIX_STATE_ROVER, typeof(mavlink_taldalix_state_rover_t),
                   MAVLINK_MSG_ID.TALDALIX_PARAM_ROVER, typeof(mavlink_taldalix_param_rover_t), parameters) { }
    }

    public class ArcPlane : ArcSystem
    {
        /// <summary>
        /// TRIM_ARSPD_CM already fills the cm/s field with a scale of 1; the map has no
        /// fs_ekf_action entry.
        /// </summary>
        private static readonly Dictionary<string, (string name, double scale)> parameters = new Dictionary<string, (string name, double scale)> {
            ["wp_radius"] = ("WP_RADIUS", 100),             // cm
            ["fs_batt_voltage"] = ("BATT_LOW_VOLT", 1000),  // mV
            ["fence_alt_max"] = ("FENCE_ALT_MAX", 1),       // m
            ["fence_radius"] = ("FENCE_RADIUS", 1),         // m
            ["rtl_alt"] = ("ALT_HOLD_RTL", 1),              // cm
            ["wpnav_speed"] = ("TRIM_ARSPD_CM", 1),         // cm/s
            ["fs_batt_enable"] = ("BATT_FS_LOW_ACT", 1),
            ["fence_enable"] = ("FENCE_ENABLE", 1),
            ["fs_thr_enable"] = ("THR_FAILSAFE", 1),
        };

        public ArcPlane(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft)
            : base(msg, taldalix, arcsoft, MAVLINK_MSG_ID.TALDALIX_STATE_PLANE, typeof(mavlink_taldalix_state_plane_t),
                   MAVLINK_MSG_ID.TALDALIX_PARAM_PLANE, typeof(mavlink_taldalix_param_plane_t), parameters) { }
    }
}
