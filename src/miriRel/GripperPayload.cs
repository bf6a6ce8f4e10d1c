/*
 * Drives a gripper through the arc system and reports its state. SensorManager builds it with a
 * component id, Initialize must run before grab and release commands take effect, and
 * ProcessCommand records the last commanded position. The periodic state message and the parameter
 * packet both carry the serial number from configuration, padded with NULs. The state message also
 * carries that recorded position and the parameter hash, and it is dropped when the hash cannot be
 * computed.
 */
using IxneMex.Mavlink;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Timers;

namespace miriRel
    {
    class GripperPayload : ISensor
        {
        /// <summary>
        /// Holds the last commanded position, not a reading from the gripper; it starts as Released
        /// and changes only after the matching arc system call returns.
        /// </summary>
        public GripperState State { get;private set; } 

        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public GripperPayload(int componentId) : base(componentId,SensorType.Gripper)
            {
            // These four values set the packet name used in the parameter hash and the message
            // types that SendState and SendParamUpdate wrap their bytes in.
            ParamPacketType = "TALDALIX_PARAM_SENSOR_GRIPPER";
            StatusPacketType = "TALDALIX_SENSOR_GRIPPER";
            StateMsgType = commMsgTypes.sensorGripper_State;
            UpdateParamMsgType = commMsgTypes.sensorGripper_ParamUpdate;

            // A missing config key leaves the serial number as the literal text EMPTY, which is
            // then sent like any other serial.
            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_Gripper","EMPTY");

            State = GripperState.Released;

            }

        public override bool Initialize()
            {
            if(!base.Initialize()) return false;

            Initialized = true;

            return Initialized; 
            }

        public override void ProcessCommand(SensorCommands cmd, object data = null)
            {
           
            switch(cmd)
                {
                // State is set only after gripper_grab returns; if the call throws, State keeps
                // its old value and the exception reaches SensorManager.ProcessCommand, which logs
                // it.
                case SensorCommands.GripperGrab:
                    if(!Initialized)
                        {
                        log.Warn("GripperGrab ignored, payload not initialized.");
                        break;
                        }
                    Taldalix.GetInstance().arcsoft.arc_system.gripper_grab();
                    State = GripperState.Grabbed;
                    break;
                case SensorCommands.GripperRelease:
                    if(!Initialized)
                        {
                        log.Warn("GripperRelease ignored, payload not initialized.");
                        break;
                        }
                    Taldalix.GetInstance().arcsoft.arc_system.gripper_release();
                    State= GripperState.Released;
                    break;
                default:
                    break;
                }
            }

        public override void Shutdown()
            {
            Initialized = false;
            }

        public override void StartSensor()
            {
            }

        public override void StopSensor()
            {
           }

        public override bool IsShutdown()
            {
            // The payload counts as shut down exactly when it is not initialized, as after Shutdown().
            return !Initialized;
            }

        public override List<SensorCommands> SupportedCommands()
            {
            // Listing both commands lets a broadcast from SensorManager.ProcessCommand with
            // component id 0 reach this payload.
            return new List<SensorCommands>() { SensorCommands.GripperGrab, SensorCommands.GripperRelease };
            }

        public override TaldalixMessage? get_sensor_message()
            { 
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();

                // The serial is padded to 24 characters with NULs before ASCII encoding, so AB12
                // becomes 4 bytes of text plus 20 zero bytes; state is 0 for Released and 1 for
                // any other position.
                var gripper_msg = new MAVLink.mavlink_taldalix_sensor_gripper_t()
                    {
                    flags= MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sensorMgr.GetCommandSequence(),
                    time_usec = Utils.epoch_usec(),
                    state = (sbyte)((State == GripperState.Released) ? 0 : 1)
                    };

                // The hash is computed after the message is built. A null hash is logged and the
                // message is skipped.
                gripper_msg.param_hash = ParameterHash();

                if(gripper_msg.param_hash == null)
                    {
                    log.Warn("Invalid Parm hash for Gripper, skipping sensor message");
                    return null;
                    }

                return new TaldalixMessage()
                    {
                    component_id = (byte) ComponentId,
                    payload = gripper_msg,
                    system_id = sensorMgr.GetSysID(),
                    message_id = gripper_msg.MsgID
                    };
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in get_sensor_message. {1}", e.GetType(), e.Message);
                return null;
                }
            }

        public override byte[]? get_sensor_param()
            {
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();
                TaldalixMessage msg = new TaldalixMessage();

                // The parameter packet carries only routing fields and the serial;
                // GenerateMAVLinkPacket turns it into bytes, and any exception yields null, which
                // SendParamUpdate logs without sending.
                var param_msg = new MAVLink.mavlink_taldalix_param_sensor_gripper_t()
                    {
                    command_sequence = sensorMgr.GetCommandSequence(),
                    target_system = sensorMgr.GetSysID(),
                    target_component = (byte)ComponentId,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0'))
                    };

                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_GRIPPER, param_msg, sensorMgr.GetSysID());
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", e.GetType(), e.Message);
                return null;
                }
            }

        public override void process_param_message(object arc_params_msg)
            {
            }
        }
    }
