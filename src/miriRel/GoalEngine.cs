using System.Collections.Generic;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;

namespace miriRel
{
    /// What the vehicle is doing: flying a mission towards destination at immediate_alt (m above home).
    public class GoalState
    {
        public bool fly;
        public mavlink_mission_item_int_t destination;
        public double immediate_alt;
        /// Last position of the followed system, if any.
        public mavlink_global_position_int_t target;
    }

    ///
    /// Keeps the goal in step with the mission loaded into the FMU and the progress it reports.
    ///
    public class GoalEngine
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        internal ArcSystem arc_system;
        public GoalState goal = new GoalState();
        /// System whose position messages are followed; -1 follows none.
        public int follow_target_system_id = -1;

        public GoalEngine(ArcSystem arcSystem)
        {
            arc_system = arcSystem;
        }

        /// Destination is the loaded mission's next waypoint after the last one reached; with none left
        /// (or no mission loaded) the vehicle has no goal to fly to.
        public void run_cycle()
        {
            APMMissionManager apm = arc_system.arcsoft.apm_mission_manager;
            List<mavlink_mission_item_int_t> mission = apm.mission_items;
            int next = apm.reached_seq + 1;
            if (apm.current_state == APMMissionState.LOADED && next < mission.Count) {
                goal.destination = mission[next];
                goal.immediate_alt = mission[next].z;
                goal.fly = true;
            } else {
                goal.destination = null;
                goal.immediate_alt = 0;
                goal.fly = false;
            }
        }

        public void apply_arc_command(mavlink_taldalix_command_t command)
        {
            log.Debug("Goal unchanged by command {0}", command.command);
        }

        public void process_target_message(TaldalixMessage msg)
        {
            if (msg.payload is mavlink_global_position_int_t position)
                goal.target = position;
        }
    }
}
