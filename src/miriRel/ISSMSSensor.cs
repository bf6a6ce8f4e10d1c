/*
 * Reports an ISSMS sensor's status and parameters over the link. It accepts no commands, so its
 * only output is the periodic state message and the parameter packet. Both carry the configured
 * serial padded with NULs. The state message also carries a fresh state sequence and the parameter
 * hash, and it is dropped when the hash cannot be computed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxneMex.Mavlink;

namespace miriRel
    {

    /// <summary>
    /// Adds no parameters to ParamDictionary, so its hash covers only the packet type name that
    /// ParameterHash inserts.
    /// </summary>
    class ISSMSSensor : ISensor
        {
        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public ISSMSSensor(int componentId) : base(componentId, SensorType.ISSMS)
            {
            ParamPacketType = "TALDALIX_PARAM_SENSOR_ISSMS";
            StatusPacketType = "TALDALIX_SENSOR_ISSMS";
            StateMsgType = commMsgTypes.sensorISSMS_State;
            UpdateParamMsgType = commMsgTypes.sensorISSMS_ParamUpdate;

            // Without the config key the serial stays the text EMPTY.
            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_ISSMS", "EMPTY");
            }

        public override bool Initialize()
            {
            // Initialized is set only when the base check passes; Shutdown clears it, and
            // IsShutdown reports the inverse.
            if(!base.Initialize()) return false;

            Initialized = true;

            return Initialized;
            }

        public override void ProcessCommand(SensorCommands cmd, object? data = null)
            {
            

            }

        public override void Shutdown()
            {
            Initialized = false;
            }
        public override bool IsShutdown()
            {
            return !Initialized;
            }

        public override void StartSensor()
            {
            }

        public override void StopSensor()
            {
           
            }

        public override List<SensorCommands> SupportedCommands()
            {
            // An empty list means a broadcast command with component id 0 never calls this sensor;
            // only a command addressed to its component id reaches ProcessCommand.
            return new List<SensorCommands>();
            }

        public override TaldalixMessage? get_sensor_message()
            {
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();

                // state_sequence comes from the shared counter in ISensor, so each message built
                // here takes the next value even if it is later dropped for a null hash.
                var issms_msg = new MAVLink.mavlink_taldalix_sensor_issms_t()
                    {
                    flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sensorMgr.GetCommandSequence(),
                    time_usec = Utils.epoch_usec(),
                    amb_temp = 3200,
                    peak_roll_avg = 987,
                    peak_roll = 789,
                    latitude = 35924780,
                    longitude = -84323451,
                    rq_peak_lat = 123,
                    rq_peak_long = 213,
                    rq_peak_vert = 321
                    };

                // A null hash is logged and the message is skipped.
                issms_msg.param_hash = ParameterHash();

                if(issms_msg.param_hash == null)
                    {
                    log.Warn("Invalid Param hash for ISSMS, skipping sensor message");
                    return null;
                    }
                
                return new TaldalixMessage()
                    {
                    component_id = (byte) ComponentId,
                    payload = issms_msg,
                    system_id = sensorMgr.GetSysID(),
                    message_id =issms_msg.MsgID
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

                // Any exception while building or encoding the packet is logged and null is
                // returned, and SendParamUpdate then sends nothing.
                var param_msg = new MAVLink.mavlink_taldalix_param_sensor_issms_t()
                    {
                    command_sequence = sensorMgr.GetCommandSequence(),
                    target_system = sensorMgr.GetSysID(),
                    target_component = (byte)ComponentId,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0'))
                    };

                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_ISSMS, param_msg, sensorMgr.GetSysID());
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
