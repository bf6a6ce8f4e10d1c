/*
 * Assembles a mission from the server and hands it to the FMU in two stages. MissionManager
 * allocates one slot per part announced by a transfer and fills the slots by 1-based sequence.
 * When every slot is filled it passes the list and the transfer's mission id to
 * MissionExecutor.load_mission. That call only stores them as pending; the next run_cycle passes
 * them to apm_mission_manager.Load_mission and records mission_id. Each class guards its own state
 * with its own lock.
 */
using System.Collections.Generic;
using System.Linq;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using NLog;

namespace miriRel
{
    ///
    /// Collects a mission from the TaldaLix server: a MISSION_TRANSFER announces its parts, then one
    /// TALDALIX_COMMAND per part (mission_sequence 1..N) fills it; a complete mission goes to the executor.
    ///
    public class MissionManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private MissionExecutor executor;
        private mavlink_taldalix_mission_transfer_t transfer;
        private mavlink_taldalix_command_t[] parts;
        private readonly object padlock = new object();

        public void connect_executor(MissionExecutor executor)
        {
            this.executor = executor;
        }

        public void process_mission_transfer_message(Taldalix source, mavlink_taldalix_mission_transfer_t transfer)
        {
            // Only direction 0 with at least one part starts a collection; anything else leaves a
            // collection in progress untouched.
            if (transfer.transfer_direction != 0 || transfer.mission_parts == 0) {
                log.Warn("Mission transfer ignored: direction {0}, {1} parts", transfer.transfer_direction, transfer.mission_parts);
                return;
            }
            lock (padlock) {
                this.transfer = transfer;
                // A new announcement discards any parts collected so far; with 3 parts announced
                // the slots are 0..2.
                parts = new mavlink_taldalix_command_t[transfer.mission_parts];
            }
            Utils.WriteLog("Mission transfer started, parts: " + transfer.mission_parts, true);
        }

        public void process_mission_item(mavlink_taldalix_command_t command)
        {
            lock (padlock) {
                if (parts == null || command.mission_sequence > parts.Length) {
                    log.Warn("Mission item {0} outside the announced mission", command.mission_sequence);
                    return;
                }
                // Sequence is 1-based, so item 3 of 3 goes to slot 2; a repeated sequence
                // overwrites its slot.
                parts[command.mission_sequence - 1] = command;
                // Slots may fill in any order; the mission is complete only when none is null.
                if (parts.Any(p => p == null))
                    return;
                Utils.WriteLog("Mission complete, " + parts.Length + " waypoints", true);
                // If no executor is connected, the completed mission is dropped, because the state
                // is cleared below.
                executor?.load_mission(transfer.mission_id, parts.ToList());
                // After clearing, further items are warned about and ignored until the next
                // transfer.
                parts = null;
                transfer = null;
            }
        }
    }

    ///
    /// Runs a complete mission: on its next cycle it has the APMMissionManager load it into the FMU.
    ///
    public class MissionExecutor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private GoalEngine goal_engine;
        private List<mavlink_taldalix_command_t> pending;
        private byte[] pending_id;
        private readonly object padlock = new object();
        /// Id of the mission last handed to the FMU.
        public byte[] mission_id;

        public MissionExecutor(GoalEngine goalEngine)
        {
            goal_engine = goalEngine;
        }

        public void load_mission(byte[] id, List<mavlink_taldalix_command_t> waypoints)
        {
            lock (padlock) {
                // A mission loaded before run_cycle picks it up replaces the earlier pending one.
                pending = waypoints;
                pending_id = id;
            }
        }

        public void run_cycle()
        {
            lock (padlock) {
                if (pending == null)
                    return;
                // Load_mission runs under the lock, so a concurrent load_mission waits until it
                // returns.
                goal_engine.arc_system.arcsoft.apm_mission_manager.Load_mission(pending);
                mission_id = pending_id;
                pending = null;
            }
        }

        public void apply_arc_command(mavlink_taldalix_command_t command)
        {
            // Only logs; the pending and loaded missions stay unchanged.
            log.Debug("Mission unchanged by command {0}", command.command);
        }
    }
}
