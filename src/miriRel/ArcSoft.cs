/*
 * Turns MAVLink packets into actions for one vehicle and relays selected events to the server link
 * held by the Taldalix object. Nothing is done until a usable heartbeat arrives from the "apm"
 * source. That heartbeat builds the vehicle object and then a goal engine, a mission executor and
 * the mission manager link, in that order. After that, "apm" packets feed the vehicle, the mission
 * upload and ack handshake, and the periodic goal and executor cycles. Packets from any other
 * source carry commands, mission transfers and parameter traffic, mostly filtered by target system
 * id. Commands are accepted only when their sequence number matches the one derived from the last
 * accepted command.
 */
using System;
using System.Linq;
using IxneMex;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;
using miriRel;
using NLog;

namespace miriRel
{
    ///
    /// Primary class for handling all arc_system activity.
    /// 
    public class ArcSoft
    {
        /// <summary>
        /// Owning object, used to send messages to the server, register with it, and supply the
        /// MySysID and MiriRelGCSId ids used to filter packets.
        /// </summary>
        private Taldalix taldalix;
        /// <summary>
        /// Stays 0 until the first vehicle is created, then holds the heartbeat sender's system id.
        /// </summary>
        public int system_id { get; internal set; }   //point to localized version of taldalix's id
        /// <summary>
        /// Byte copy of the heartbeat's vehicle type, set with system_id.
        /// </summary>
        public byte system_type { get; internal set; }

        /// <summary>
        /// Null until a heartbeat produces a vehicle, and creation is retried on each later
        /// heartbeat while it stays null. Nothing in this class sets it back to null afterwards.
        /// </summary>
        public ArcSystem arc_system;

        /// <summary>
        /// Created together with arc_system and null before that, so anything that dereferences it
        /// must run after the arc_system null check.
        /// </summary>
        public GoalEngine goal_engine;
        public MissionExecutor mission_executor;
        /// <summary>
        /// Exists from construction, but only gets an executor connected once the vehicle is
        /// created.
        /// </summary>
        public MissionManager mission_manager;
        public APMMissionManager apm_mission_manager;

        /// <summary>
        /// Guards only the check-and-create of arc_system, so two threads cannot both build a
        /// vehicle from concurrent heartbeats.
        /// </summary>
        private object arc_system_padlock = new object();
        private NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last accepted command sequence. Incoming commands are checked against the value derived
        /// from it.
        /// </summary>
        public uint command_sequence;
        /// <summary>
        /// System id of the sender of the last accepted command.
        /// </summary>
        private int command_system;

        /// <summary>
        /// Leaves the vehicle-dependent objects null. Only the two mission managers can be built
        /// before a heartbeat arrives.
        /// </summary>
        public ArcSoft(Taldalix _taldalix)
        {
            taldalix = _taldalix;
            goal_engine = null;
            mission_executor = null;
            arc_system = null;
            mission_manager = new MissionManager();
            apm_mission_manager = new APMMissionManager(taldalix);
            // The seed is the current millisecond, 0 to 999, so there are at most 1000 distinct
            // starting sequences. Next(0, int.MaxValue) gives 0 to int.MaxValue-1, which always
            // fits in uint.
            Random random = new Random(DateTime.Now.Millisecond);
            command_sequence = (uint)random.Next(0, int.MaxValue); // so we don't start at 0 EVER for our sequence.
            command_system = 0;
        }

        /// Return the MAVLink State Message from this arc_system
        public TaldalixMessage get_state_message()
        {
            // Returns null until a vehicle exists.
            if (arc_system != null)
                return arc_system.get_state_message();
            return null;
        }

        /// This function processess a new incoming mavlink packet, types it, finds/creates an ArcSystem
        ///  and sends it along to our ever growing list of if's to process it. (Daunting even to me!)
        public void process_packet(TaldalixMessage msg, string source)
        {
            try {
                // A null source throws on Equals, and that exception lands in the catch block
                // below.
                if (msg == null || source.Equals(""))
                    return;

                lock (arc_system_padlock) {
                    // Only a heartbeat from the autopilot link can create the vehicle. Heartbeats
                    // from other sources, and any packet once a vehicle exists, skip this block.
                    if (arc_system == null && source.Equals("apm") && msg.payload is mavlink_heartbeat_t) {
                        mavlink_heartbeat_t heartbeat = (mavlink_heartbeat_t)msg.payload;
                        // Heartbeats whose autopilot field is INVALID never create a vehicle.
                        if (heartbeat.autopilot != MAV_AUTOPILOT.INVALID) {
                            Utils.WriteLog("FMU Heartbeat detected, creating new TaldaLix system.",true);
                            arc_system = Create_arc_system_from_heartbeat(msg);
                            if (arc_system != null) {
                                mavlink_heartbeat_t hmsg = msg.payload as mavlink_heartbeat_t;
                                if (hmsg != null) {
                                    // The chained assignment gives the vehicle and this class the
                                    // same sender id.
                                    system_id = arc_system.system_id = msg.system_id;
                                    system_type = (byte)hmsg.type;
                                    arc_system.system_type = hmsg.type;
                                }
                                // The order matters: the engine wraps the vehicle, the executor
                                // wraps the engine, and the mission manager needs the executor.
                                // After that the boot is announced and the autopilot's mission is
                                // cleared.
                                goal_engine = new GoalEngine(arc_system);
                                mission_executor = new MissionExecutor(goal_engine);
                                mission_manager.connect_executor(mission_executor);
                                arc_system.MavLinkInitiated();
                                taldalix.SendArcMessage(MAV_SEVERITY.INFO, "Boot: miriRel 0.01");
                                taldalix.RegisterWithServer();
                                apm_mission_manager.Send_mission_clear();
                            } else {
                                log.Error("Create_arc_system_from_heartbeat returned a NULL arc_system!");
                            }
                        }
                    }
                }

                // Before a vehicle exists, every packet is dropped here. The heartbeat that
                // created the vehicle continues and is processed below like any other.
                if (arc_system == null)
                    return;

                if (source.Equals("apm")) {
                    // Every autopilot packet reaches the vehicle first, whatever its type.
                    arc_system?.process_apm_message(msg);
                    if (msg.payload is mavlink_statustext_t) {
                        mavlink_statustext_t statustext = msg.payload as mavlink_statustext_t;
                        string txt = statustext.text;
                        // MAVLink severities rise in number as they get milder (EMERGENCY is 0,
                        // WARNING is 4). Only EMERGENCY, ALERT, CRITICAL and ERROR text is
                        // forwarded here.
                        if ((byte)statustext.severity < (byte)MAV_SEVERITY.WARNING) {
                            taldalix.SendArcMessage(statustext.severity, txt);
                        }
                        Utils.WriteLog("StatusText From FMU: " + txt, true);
                        // Battery and motor e-stop text is also relayed at DEBUG, so a severe one
                        // can be sent twice.
                        if (txt.Contains("Battery") || txt.Contains("MotorEStop")) {
                            taldalix.SendArcMessage(MAV_SEVERITY.DEBUG, txt);
                        }
                        if (txt.Contains("Hit ground")) {
                            taldalix.SendArcMessage(MAV_SEVERITY.WARNING, txt);
                        }
                    }
                    if (msg.payload is mavlink_camera_feedback_t) {
                        log.Info("ImageCaptured From FMU: " + msg.toJson());
                        // Each camera feedback is wrapped as an image position and handed to the
                        // sensor manager as a picture-taken command.
                        taldalixImagePosition position = new taldalixImagePosition(msg.payload as mavlink_camera_feedback_t);
                        SensorManager.GetInstance().ProcessCommand(SensorCommands.TakePicture, position);
                    }
                    if (msg.payload is mavlink_mission_ack_t) {
                        // An ack addressed to another system ends handling of this whole packet.
                        if ((msg.payload as mavlink_mission_ack_t).target_system != taldalix.MiriRelGCSId)
                            return;
                        Utils.WriteLog("MissionAck From FMU: " + msg.toJson(), true);
                        // The current goal is passed so that an error result can be classified by
                        // what the vehicle was doing.
                        process_mission_ack(msg, goal_engine.goal);
                    }
                    if (msg.payload is mavlink_mission_item_reached_t) {
                        Utils.WriteLog("MissionItemReached From FMU: " + ((mavlink_mission_item_reached_t)msg.payload).seq.ToString(), true);
                        // Reached through the Taldalix singleton's ArcSoft rather than through
                        // this instance's field.
                        Taldalix.GetInstance().arcsoft.apm_mission_manager.Process_mission_reached((mavlink_mission_item_reached_t)msg.payload);
                    }
                    if (msg.payload is mavlink_mission_request_t) {
                        process_mission_request(msg);
                    }
                    // These three message types drive the control loop, so the goal engine and
                    // then the executor run once per such message. Their rate sets how often goals
                    // are evaluated.
                    if (msg.payload is mavlink_heartbeat_t || msg.payload is mavlink_global_position_int_t ||
                        msg.payload is mavlink_rangefinder_t) {
                        goal_engine?.run_cycle();
                        mission_executor?.run_cycle();
                    }
                } else {
                    // Non-autopilot sources: commands count only when addressed to this vehicle's
                    // MySysID.
                    if (msg.payload is mavlink_taldalix_command_t &&
                        (msg.payload as mavlink_taldalix_command_t).target_system == taldalix.MySysID) {
                        process_arc_command(source, msg);
                    }
                    if (msg.payload is mavlink_taldalix_mission_transfer_t &&
                        (msg.payload as mavlink_taldalix_mission_transfer_t).target_system == taldalix.MySysID) {
                        process_mission_transfer(taldalix, msg);
                    }
                    // A target_component of 0 means the vehicle's own parameters. Any other value
                    // picks a sensor by component id, and an unknown id is silently ignored.
                    if (msg.payload is mavlink_taldalix_param_request_read_t) {
                        mavlink_taldalix_param_request_read_t pmsg = msg.payload as mavlink_taldalix_param_request_read_t;
                        byte targetsystem = pmsg.target_system;
                        if (targetsystem == taldalix.MySysID && arc_system != null) {
                            if (pmsg.target_component == 0) {
                                log.Debug("Received mavlink_taldalix_param_request_read_t");
                                arc_system.process_param_request(msg);
                            } else {
                                ISensor sensor = SensorManager.GetInstance().GetSensorByCompId(pmsg.target_component);
                                if (sensor != null) {
                                    log.Debug("Received a Sensor Param request for {0}", sensor.Type.ToString());
                                    sensor.SendParamUpdate();
                                }
                            }
                        } else {
                            // Also reached for a request addressed to another system, not only for
                            // an unknown one.
                            log.Warn("param_request with unknown target {0}", targetsystem);
                        }
                    }

                    // Only logs clock skew. For example, time_unix_usec 1,000,000 becomes 1 s
                    // after the epoch, tdif is now minus that time (positive when the sender's
                    // clock is behind), and time_boot_ms 12500 is logged as 12.5 s.
                    if (msg.payload is mavlink_system_time_t) {
                        DateTime date = DateTime.UtcNow;
                        mavlink_system_time_t tmsg = msg.payload as mavlink_system_time_t;
                        DateTime msgdt = Utils.EpochToDateTime(tmsg.time_unix_usec / 1e6);
                        var tdif = date - msgdt;
                        log.Info("mavlink_system_time_t: FromServer:{0} ToServer:{1}", tdif.TotalSeconds, tmsg.time_boot_ms / 1000.0);
                    }

                    if (arc_system != null) {
                        bool processed = false;
                        // Copter, rover and plane parameter sets apply only when addressed to this
                        // vehicle. Sensor parameter sets are routed by target_component with no
                        // system id check.
                        switch (msg.payload) {
                            case mavlink_taldalix_param_copter_t param when param.target_system == taldalix.MySysID:
                                arc_system.process_param_message(msg);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_rover_t param when param.target_system == taldalix.MySysID:
                                arc_system.process_param_message(msg);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_plane_t param when param.target_system == taldalix.MySysID:
                                arc_system.process_param_message(msg);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_camera_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_priverio_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_gripper_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_issms_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_switch_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_flow_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_battery_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_cameragimbal_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                            case mavlink_taldalix_param_sensor_supervolo_t param:
                                SensorManager.GetInstance().process_param_message(param.target_component, msg.payload);
                                processed = true;
                                break;
                        }
                    }

                    // Communication group configuration is passed on with its source name.
                    if (msg.payload is mavlink_taldalix_comm_group_configuration_t) {
                        taldalix.configuration(source, msg);
                    }

                    // Packets sent by the system being followed are fed to the goal engine as
                    // target updates.
                    if (msg.system_id == goal_engine.follow_target_system_id) {
                        goal_engine.process_target_message(msg);
                    }
                }
            }catch(Exception ex) {
                // Any exception in packet handling is logged by message only and the packet is
                // dropped. The lock statement releases the padlock even when it throws.
                Utils.WriteLog("Error in process_packet " + ex.Message,false);
            }
        }

        /// <summary>
        /// Looks up the flight mode name by vehicle type and custom_mode. An INITIALISING mode
        /// returns null, so creation is retried on a later heartbeat. Type lists are checked in the
        /// order copters, rovers, planes and the first match wins. An unlisted type returns null,
        /// which the caller logs as an error.
        /// </summary>
        private ArcSystem Create_arc_system_from_heartbeat(TaldalixMessage msg)
        {
            mavlink_heartbeat_t heartbeat = msg.payload as mavlink_heartbeat_t;
            if (heartbeat != null) {
                string flight_mode = Definitions.Mode_mapping_bynumber((byte)heartbeat.type)[heartbeat.custom_mode];
                if (flight_mode.Equals("INITIALISING")) {
                    Utils.WriteLog("FC is still initializing, no ArcSystem created.",true);
                    return null;
                }
                if (TaldalixParams.ArcParameters.copters.Contains((uint)heartbeat.type)) {
                    return new ArcCopter(msg,taldalix,this);
                }
                if (TaldalixParams.ArcParameters.rovers.Contains((uint)heartbeat.type)) {
                    return new ArcRover(msg,taldalix,this);
                }
                if (TaldalixParams.ArcParameters.planes.Contains((uint)heartbeat.type)) {
                    return new ArcPlane(msg,taldalix,this);
                }
                return null;
            }
            return null;
        }

        private void process_mission_ack(TaldalixMessage msg, GoalState goal_state)
        {
            // A payload that is not an ack is ignored.
            var ack = msg.payload as mavlink_mission_ack_t;
            if (ack == null)
                return;
            log.Debug("process_mission_ack() - Type:{0} Result:{1} ",ack.mission_type,ack.type);
            string warning = null;
            
            // Accepted results go to the APM mission manager. Denied and error results raise a
            // warning. Any other result matters only during a mission load.
            switch (ack.type) {
                case MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED:
                    apm_mission_manager.Process_mission_ack(ack);
                    break;
                case MAV_MISSION_RESULT.MAV_MISSION_DENIED:  
                    log.Warn("MAV_MISSION_DENIED");
                    warning = "Mission: Denied";
                    break;
                case MAV_MISSION_RESULT.MAV_MISSION_ERROR:   // Position breach?
                    log.Warn("MAV_MISSION_ERROR");
                    // An error result is classified by the goal. Flying with a destination is
                    // reported as a position breach. Flying with a positive altitude is reported
                    // as a take-off or altitude breach. For example, immediate_alt 0.0005 gives
                    // (int)0.5 = 0, so it falls through to the generic error.
                    if (goal_state.fly && goal_state.destination != null) {
                        warning = "Geofence Position Breach";
                    } else if (goal_state.fly && (int)(goal_state.immediate_alt * 1000) > 0) {
                        warning = "Take-off Failure or Geofence Altitude Breach";
                    } else {
                        warning = "Mission: Error";
                    }
                    break;
                default:
                    // An unexpected result during LOADING aborts the load by resetting the state
                    // to CLEAR. Outside LOADING it is ignored.
                    if (apm_mission_manager.current_state == APMMissionState.LOADING) {
                        warning = "Mission (LOADING): " + ack.type.ToString();
                        apm_mission_manager.current_state = APMMissionState.CLEAR;
                    }
                    break;
            }
            
            // A single warning text is both sent to the server and logged.
            if(!string.IsNullOrEmpty(warning) ) 
                taldalix.SendArcMessage(MAV_SEVERITY.WARNING, warning);
            if (!string.IsNullOrEmpty(warning))
                log.Warn(warning);
        }
        private void process_mission_request(TaldalixMessage msg)
        {
            mavlink_mission_request_t request = msg.payload as mavlink_mission_request_t;
            // Only requests addressed to this GCS id are served, since the autopilot may be
            // uploading to another ground station.
            if (request.target_system != taldalix.MiriRelGCSId)
                return;
            apm_mission_manager.Process_mission_request(request);
        }

        private void process_arc_command(string source, TaldalixMessage msg)
        {
            mavlink_taldalix_command_t arc_command = msg.payload as mavlink_taldalix_command_t;

            // Mission items (mission_sequence > 0) go straight to the mission manager and skip the
            // command sequence check.
            if (arc_command.mission_sequence > 0) {
                mission_manager.process_mission_item(arc_command);
                return;
            }

            // The command is accepted only if its sequence equals the value derived from the last
            // accepted one. On a mismatch, command_sequence is left unchanged so the sender can
            // retry.
            uint sequence = ArcCommands.nextCommandSequence(command_sequence,arc_command);
            if (sequence != arc_command.command_sequence) {
                log.Warn("TaldaLix Command NOT accepted. seq={0},{1} cmd:{2}",command_sequence,sequence,arc_command.command.ToString());
                return;
            }
            if (arc_system == null) {
                log.Warn("Warning, arc_command received before arc_system is defined.");
            }
            // The sender and the new sequence are recorded before the command is applied.
            command_system = msg.system_id;
            command_sequence = sequence;
            log.Debug("TaldaLix Command Accepted: " + arc_command.command.ToString());
            // Every accepted command reaches both the executor and the goal engine, in that order,
            // before the command-specific handling below.
            mission_executor.apply_arc_command(arc_command);
            goal_engine.apply_arc_command(arc_command);
            if (arc_command.command == TALDALIX_CMD.SET_INTERVAL) {
                // For param1 1 or 255, param2 and param3 are scaled by 0.001 and truncated. For
                // example, 5000 becomes 5, but 999 becomes 0. A param1 of 0 changes nothing.
                switch (arc_command.param1) {
                    case 0:
                        break;
                    case 1:
                    case 255:
                        taldalix.cellular_state_interval = (int)(arc_command.param2 * 0.001);
                        taldalix.satellite_state_interval = (int)(arc_command.param3 * 0.001);
                        break;
                    default:
                        log.Warn("Unknown parameter to SET_INTERVAL Message");
                        break;
                }
            }
            // IDENTIFY re-registers with the server and reports the software version.
            if (arc_command.command == TALDALIX_CMD.IDENTIFY) {
                taldalix.RegisterWithServer();
                taldalix.SendArcMessage(MAV_SEVERITY.INFO, Taldalix.version);
            }
            if (arc_command.command == TALDALIX_CMD.SET_COMPASS_DEC) {
                // Declination arrives as hundredths. For example, param1 1250 sets COMPASS_DEC to
                // 12.5.
                arc_system.set_parameter("COMPASS_DEC",(float)(arc_command.param1 * 0.01),MAV_PARAM_TYPE.REAL32);
            }

            // Each gimbal command acts only if the CameraGimbal sensor is a GimbalSensor.
            // Otherwise it is silently ignored.
            if (arc_command.command == TALDALIX_CMD.SET_CAMERAGIMBAL_MODE) {
                log.Debug("SET_CAMERAGIMBAL_MODE called for new mode {0}", arc_command.param1);
                ISensor sensor = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal);
                if (sensor is GimbalSensor) {
                    (sensor as GimbalSensor).set_gimbal_mode((SENSOR_CAMERAGIMBAL_MODE_FLAG) arc_command.param1);
                }
            } else if (arc_command.command == TALDALIX_CMD.SET_CAMERAGIMBAL_VIDEO) {
                log.Debug("SET_CAMERAGIMBAL_VIDEO called for new mode {0}", arc_command.param1);
                ISensor sensor = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal);
                if (sensor is GimbalSensor) {
                    (sensor as GimbalSensor).set_gimbal_videomode((SENSOR_CAMERAGIMBAL_VIDEO_FLAG) arc_command.param1);
                }
            } else if (arc_command.command == TALDALIX_CMD.SET_CAMERAGIMBAL_POSITION) {
                log.Debug("SET_CAMERAGIMBAL_POSITION called Roll:{0} Pitch:{1} Zoom:{2}", arc_command.param1,
                    arc_command.param2, arc_command.param3);
                ISensor sensor = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal);
                if (sensor is GimbalSensor)
                    (sensor as GimbalSensor).adjust_gimbal_position(arc_command.param1, arc_command.param2,
                        arc_command.param3);
            } else if (arc_command.command == TALDALIX_CMD.SET_CAMERAGIMBAL_RECORD) {
                log.Debug("SET_CAMERAGIMBAL_RECORD called for new mode Param1:{0} Param2:{1}", arc_command.param1, arc_command.param2);
                ISensor sensor = SensorManager.GetInstance().GetSensorByType(SensorType.CameraGimbal);
                if (sensor is GimbalSensor) {
                    (sensor as GimbalSensor).set_gimbal_record(arc_command.param1,arc_command.param2);
                }
            } else if (arc_command.command == TALDALIX_CMD.SENSOR_CMD) {
                SensorManager sensorManager = SensorManager.GetInstance();
                log.Debug("SENSOR_CMD received. Cmd:{0} ComponentId:{1} Param3:{2}", arc_command.param1, arc_command.param2,
                    arc_command.param3);
                // param1 picks the manager action and param3 == 1 means on, anything else off. A
                // non-zero param2 names one sensor type, and 0 sends the command to the whole
                // manager. For example, StreamVideo with param2 0 and param3 1 sends StartStream
                // to the manager. The body is always null.
                SensorCommands command = SensorCommands.Ignore;
                object body = null;
                ISensor sensor = null;
                if (arc_command.param2 != 0) {
                    sensor = sensorManager?.GetSensorByType((SensorType)arc_command.param2);
                }
                switch ((SENSORMGR_CMDS) arc_command.param1) {
                    case SENSORMGR_CMDS.SensorState:
                        command = arc_command.param3 == 1 ? SensorCommands.Enable : SensorCommands.Disable;
                        break;
                    case SENSORMGR_CMDS.StreamVideo:
                        command = arc_command.param3 == 1 ? SensorCommands.StartStream : SensorCommands.StopStream;
                        break;
                    default:
                        break;
                }
                // Unrecognised sub-commands stay Ignore and nothing is sent. A sensor type with no
                // sensor falls back to the manager.
                if (command != SensorCommands.Ignore) {
                    if (sensor != null) {
                        sensor.ProcessCommand(command, body);
                    } else {
                        sensorManager?.ProcessCommand(command, body);
                    }
                }
            }
        }

        /// <summary>
        /// Direction 0 transfers must carry the last accepted command sequence. Other directions
        /// are passed on without a sequence check.
        /// </summary>
        private void process_mission_transfer(Taldalix source, TaldalixMessage msg)
        {
            mavlink_taldalix_mission_transfer_t transfer = msg.payload as mavlink_taldalix_mission_transfer_t;
            if (transfer.transfer_direction == 0) {
                if(command_sequence != transfer.command_sequence) {
                    Utils.WriteLog("Rejected mission transfer, sequence mismatch",false);
                    return;
                }
            }

            mission_manager.process_mission_transfer_message(source,transfer);
        }

        /// <summary>
        /// Returns the vehicle's system id, or 1 while no vehicle exists.
        /// </summary>
        public int autopilot_id {
            get {
                if(arc_system != null)
                    return arc_system.system_id;
                else
                    return 1;
            }
        }

    }
}
