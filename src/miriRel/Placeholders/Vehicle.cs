// Compile-only placeholders for the vehicle/mission types (GAPS.md §2.1, §2.2, §2.4).
// The vehicle helper deletes this file when the real types land.
using System;
using System.Collections.Generic;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel
{
    public enum APMMissionState { CLEAR, LOADING }

    public class ArcSystem
    {
        public int system_id;
        public MAV_TYPE system_type;
        public object get_message(Type messageType) => throw new NotImplementedException();
        public TaldalixMessage get_state_message() => throw new NotImplementedException();
        public void MavLinkInitiated() => throw new NotImplementedException();
        public void process_apm_message(TaldalixMessage msg) => throw new NotImplementedException();
        public void process_param_request(TaldalixMessage msg) => throw new NotImplementedException();
        public void process_param_message(TaldalixMessage msg) => throw new NotImplementedException();
        public void set_parameter(string name, float value, MAV_PARAM_TYPE type) => throw new NotImplementedException();
        public void gripper_grab() => throw new NotImplementedException();
        public void gripper_release() => throw new NotImplementedException();
    }

    public class ArcCopter : ArcSystem
    {
        public ArcCopter(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft) => throw new NotImplementedException();
    }

    public class ArcRover : ArcSystem
    {
        public ArcRover(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft) => throw new NotImplementedException();
    }

    public class ArcPlane : ArcSystem
    {
        public ArcPlane(TaldalixMessage msg, Taldalix taldalix, ArcSoft arcsoft) => throw new NotImplementedException();
    }

    public static class Definitions
    {
        public static Dictionary<uint, string> Mode_mapping_bynumber(byte vehicleType) => throw new NotImplementedException();
    }

    public static class TaldalixParams
    {
        public static class ArcParameters
        {
            public static List<uint> copters = new List<uint>();
            public static List<uint> rovers = new List<uint>();
            public static List<uint> planes = new List<uint>();
            public static byte[] hashParameter(Dictionary<string, object> parameters) => throw new NotImplementedException();
        }
    }

    public static class ArcCommands
    {
        public static uint nextCommandSequence(uint currentSequence, mavlink_taldalix_command_t command) => throw new NotImplementedException();
    }

    public class GoalState
    {
        public bool fly;
        public taldalixPosition destination;
        public double immediate_alt;
    }

    public class GoalEngine
    {
        public GoalState goal;
        public int follow_target_system_id;
        public GoalEngine(ArcSystem arcSystem) => throw new NotImplementedException();
        public void run_cycle() => throw new NotImplementedException();
        public void apply_arc_command(mavlink_taldalix_command_t command) => throw new NotImplementedException();
        public void process_target_message(TaldalixMessage msg) => throw new NotImplementedException();
    }

    public class MissionExecutor
    {
        public MissionExecutor(GoalEngine goalEngine) => throw new NotImplementedException();
        public void run_cycle() => throw new NotImplementedException();
        public void apply_arc_command(mavlink_taldalix_command_t command) => throw new NotImplementedException();
    }

    public class MissionManager
    {
        public void connect_executor(MissionExecutor executor) => throw new NotImplementedException();
        public void process_mission_item(mavlink_taldalix_command_t command) => throw new NotImplementedException();
        public void process_mission_transfer_message(Taldalix source, mavlink_taldalix_mission_transfer_t transfer) => throw new NotImplementedException();
    }

    public class APMMissionManager
    {
        public APMMissionState current_state { get; set; }
        public APMMissionManager(Taldalix taldalix) { }
        public void Send_mission_clear() => throw new NotImplementedException();
        public void Process_mission_reached(mavlink_mission_item_reached_t msg) => throw new NotImplementedException();
        public void Process_mission_ack(mavlink_mission_ack_t msg) => throw new NotImplementedException();
        public void Process_mission_request(mavlink_mission_request_t msg) => throw new NotImplementedException();
    }
}
