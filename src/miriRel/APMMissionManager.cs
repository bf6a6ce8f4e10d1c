using System.Collections.Generic;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;

namespace miriRel
{
    /// Where the FMU's mission stands: none, being uploaded, or accepted by the FMU.
    public enum APMMissionState
    {
        CLEAR = 0,
        LOADING = 1,
        LOADED = 2
    }

    ///
    /// Loads missions into the FMU with ArduPilot's mission protocol (MISSION_COUNT, a MISSION_ITEM_INT
    /// for each MISSION_REQUEST, MISSION_ACK), clears them, and records the waypoints reached.
    ///
    public class APMMissionManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private Taldalix taldalix;
        /// The mission as sent to the FMU; item 0 is home, as ArduPilot keeps it.
        public List<mavlink_mission_item_int_t> mission_items { get; private set; } = new List<mavlink_mission_item_int_t>();
        public APMMissionState current_state { get; set; } = APMMissionState.CLEAR;
        /// Sequence of the last waypoint the FMU reported reached.
        public int reached_seq { get; private set; }

        public APMMissionManager(Taldalix taldalix)
        {
            this.taldalix = taldalix;
        }

        public void Send_mission_clear()
        {
            mission_items = new List<mavlink_mission_item_int_t>();
            reached_seq = 0;
            current_state = APMMissionState.CLEAR;
            taldalix.SendToAPM(MAVLINK_MSG_ID.MISSION_CLEAR_ALL, new mavlink_mission_clear_all_t() {
                target_system = target_system, target_component = 0
            });
        }

        /// Starts the upload of the waypoints (latitude, longitude in degE7 and altitude in mm above home
        /// in param5..7), preceded by home: the FMU's home position if known, else the first waypoint.
        public void Load_mission(List<mavlink_taldalix_command_t> waypoints)
        {
            var items = new List<mavlink_mission_item_int_t>();
            var home = taldalix.arcsoft?.arc_system?.get_message(typeof(mavlink_home_position_t)) as mavlink_home_position_t;
            items.Add(home != null ? waypoint(0, home.latitude, home.longitude, home.altitude / 1000f)
                                   : waypoint(0, waypoints[0].param5, waypoints[0].param6, waypoints[0].param7 / 1000f));
            foreach (var w in waypoints)
                items.Add(waypoint((ushort)items.Count, w.param5, w.param6, w.param7 / 1000f));

            mission_items = items;
            reached_seq = 0;
            current_state = APMMissionState.LOADING;
            Utils.WriteLog("Loading mission into the FMU, items: " + items.Count, true);
            taldalix.SendToAPM(MAVLINK_MSG_ID.MISSION_COUNT, new mavlink_mission_count_t() {
                count = (ushort)items.Count, target_system = target_system, target_component = 0
            });
        }

        public void Process_mission_request(mavlink_mission_request_t msg)
        {
            if (current_state != APMMissionState.LOADING || msg.seq >= mission_items.Count) {
                log.Warn("MISSION_REQUEST for item {0} with no such item loading", msg.seq);
                return;
            }
            taldalix.SendToAPM(MAVLINK_MSG_ID.MISSION_ITEM_INT, mission_items[msg.seq]);
        }

        public void Process_mission_ack(mavlink_mission_ack_t msg)
        {
            if (current_state == APMMissionState.LOADING) {
                current_state = APMMissionState.LOADED;
                Utils.WriteLog("Mission accepted by the FMU", true);
            }
        }

        public void Process_mission_reached(mavlink_mission_item_reached_t msg)
        {
            reached_seq = msg.seq;
        }

        private byte target_system => (byte)(taldalix.arcsoft?.autopilot_id ?? 1);

        private mavlink_mission_item_int_t waypoint(ushort seq, int latitude, int longitude, float altitude)
        {
            // MAV_CMD_NAV_WAYPOINT (16) in MAV_FRAME_GLOBAL_RELATIVE_ALT_INT (6)
            return new mavlink_mission_item_int_t() {
                seq = seq, command = MAV_CMD.NAV_WAYPOINT, frame = 6, autocontinue = 1,
                x = latitude, y = longitude, z = altitude, target_system = target_system, target_component = 0
            };
        }
    }
}
