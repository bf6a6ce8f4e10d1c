/*
 * Tracks an on/off switch payload whose state is set by commands and reported in each state
 * message. Once Initialize has run, SensorStateOn and SensorStateOff reach SetSwitchState.
 * SetSwitchState updates both the State property and the STATUS parameter under a private lock,
 * and get_sensor_message reads STATUS as the status byte. The parameter packet carries routing
 * fields and the serial.
 */
using IxneMex.Mavlink;
using System;
using System.Collections.Generic;
using System.Device.Gpio;
using System.IO.Ports;
using System.Text;

namespace miriRel
    {
    class SwitchSensor : ISensor
        {
        /// <summary>
        /// Mirrors the STATUS parameter; SetSwitchState changes both together, and it starts false.
        /// </summary>
        public bool State { get; private set; }
      
        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serializes SetSwitchState calls, so the compare and the two writes happen as one step.
        /// </summary>
        readonly object sensor_padlock = new object();

        public SwitchSensor(int componentId) :  base(componentId,SensorType.Switch)
            {
            ParamPacketType = "TALDALIX_PARAM_SENSOR_SWITCH";
            StatusPacketType = "TALDALIX_SENSOR_SWITCH";
            StateMsgType = commMsgTypes.sensorSwitch_State;
            UpdateParamMsgType = commMsgTypes.sensorSwitch_ParamUpdate;

            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_Switch", "EMPTY");

            State = false;

            // STATUS is created with inHash false, so switching on or off never changes the
            // parameter hash.
            ParamDictionary.Add("STATUS",
           new ParamValues(
               ParamName: "STATUS",
               value: 0,
               ptype: default(MAVLink.MAV_PARAM_TYPE),
               scale: 0,inHash:false,lastAckedValue: 0
               )
           );

            }
        
        public override bool Initialize()
            {
            if(!base.Initialize()) return false;

            Initialized = true;

            return Initialized;
            }

        public override void ProcessCommand(SensorCommands cmd, object? data = null)
            {
            switch(cmd)
                {
                case SensorCommands.SensorStateOn:
                    // Commands before Initialize or after Shutdown are logged and dropped, leaving
                    // the state unchanged.
                    if(!Initialized)
                        {
                        log.Warn("SensorStateOn ignored, payload not initialized.");
                        break;
                        }
                    SetSwitchState(true);
                    break;
                case SensorCommands.SensorStateOff:
                    if(!Initialized)
                        {
                        log.Warn("SensorStateOff ignored, payload not initialized.");
                        break;
                        }
                    SetSwitchState(false);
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
            return !Initialized;
            }


        public override List<SensorCommands> SupportedCommands()
            {
            // Both commands are listed so a broadcast with component id 0 reaches this payload.
            return new List<SensorCommands>() { SensorCommands.SensorStateOn, SensorCommands.SensorStateOff };
            }

        public override TaldalixMessage? get_sensor_message()
            {
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();

                // status is the STATUS value cast to byte, 1 when on and 0 when off, read at the
                // moment the message is built.
                var switch_msg = new MAVLink.mavlink_taldalix_sensor_switch_t()
                    {
                    flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sensorMgr.GetCommandSequence(),
                    time_usec = Utils.epoch_usec(),
                    status = (byte)ParamDictionary["STATUS"].value
                    };

                // With no inHash entries, the hash covers only the packet type name set in the
                // constructor.
                switch_msg.param_hash = ParameterHash();

                if(switch_msg.param_hash == null)
                    {
                    log.Warn("Invalid Parm hash for Switch, skipping sensor message");
                    return null;
                    }

                return new TaldalixMessage()
                    {
                    component_id = (byte) ComponentId,
                    payload = switch_msg,
                    system_id = sensorMgr.GetSysID(),
                    message_id = switch_msg.MsgID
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

                var param_msg = new MAVLink.mavlink_taldalix_param_sensor_switch_t()
                    {
                    command_sequence = sensorMgr.GetCommandSequence(),
                    target_system = sensorMgr.GetSysID(),
                    target_component = (byte)ComponentId,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0'))
                    };

                // Any failure in building or encoding returns null, and SendParamUpdate then logs
                // a warning without sending.
                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SWITCH, param_msg, sensorMgr.GetSysID());
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", e.GetType(), e.Message);
                return null;
                }
            }

        public override void process_param_message(object arc_params_msg)
            {
            // Only a switch parameter message is recognised, and it is only logged; any other type
            // is ignored.
            if(arc_params_msg is MAVLink.mavlink_taldalix_param_sensor_switch_t)
                {
                log.Debug("Sensor Param Update Message");
                }
            }

        /// <summary>
        /// SetSwitchState is public and skips the Initialized check that ProcessCommand applies.
        /// </summary>
        public void SetSwitchState(bool ShouldBeOn)
            {
            lock(sensor_padlock)
                {
                // Repeating the current state returns early, so the parameter value is written
                // only on a change.
                if(ShouldBeOn == State) return;

                State = ShouldBeOn;
                ParamDictionary["STATUS"].value = State ? 1 : 0;
                }
            }
        }
    }
