/*
 * Defines the contract each sensor payload implements and the shared plumbing that SensorManager
 * drives. SendState asks the subclass for its state message and sends it, and SendParamUpdate does
 * the same for the parameter packet. ParameterHash and GetSensorStateSequence supply fields that
 * the subclasses put into their state messages. The subclasses in this code overwrite the packet
 * names and message types set here from their constructors.
 */
using IxneMex.Mavlink;
using System;
using System.Collections.Generic;
using System.Threading;

namespace miriRel
    {
    public abstract class ISensor
        {
        /// <summary>
        /// Seeded in the constructor and advanced atomically, so concurrent state builds never
        /// share a sequence value.
        /// </summary>
        protected long SensorSequence=0;

        public abstract List<SensorCommands> SupportedCommands();
        public abstract void StartSensor();
        public abstract void StopSensor();
        public abstract bool IsShutdown();
        public abstract void ProcessCommand(SensorCommands cmd, object data = null);
        public abstract TaldalixMessage? get_sensor_message();
        public abstract byte[]?        get_sensor_param();
        public abstract void          process_param_message(object arc_params_msg);

        #region props
        private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        public bool Initialized { get; protected set; } = false;
        public int ComponentId { get; private set; }

        public SensorType Type { get; private set; } = SensorType.Camera;
        public string SerialNumber { get; protected set; } = "EMPTY";

        public string ParamPacketType { get; protected set; } = "EMPTY";

        public string StatusPacketType { get; protected set; } = "EMPTY";

        /// <summary>
        /// These defaults name battery message types; each subclass in this code replaces both in
        /// its constructor.
        /// </summary>
        protected commMsgTypes StateMsgType = commMsgTypes.sensorBattery_State;
        protected commMsgTypes UpdateParamMsgType = commMsgTypes.sensorBattery_ParamUpdate;

        /// <summary>
        /// Entries flagged inHash feed ParameterHash; the others only hold values, such as the
        /// cached readings in SuperVoloSensor.
        /// </summary>
        public Dictionary<string, ParamValues> ParamDictionary = new Dictionary<string, ParamValues>();

        #endregion

        protected ISensor(int componentId, SensorType type)
            {
            ComponentId = componentId;
            Type = type;
            // The seed is Utils.epoch_sec() shifted left 16 bits, so if that returns 1000 the seed
            // is 65,536,000 and the first state message carries 65,536,001.
            SensorSequence = (long)Utils.epoch_sec() << 16;
            }

        public virtual bool Initialize() {return true;}
        public virtual void Shutdown() { }

        public virtual void SendState()
            {
            try
                {
                TaldalixMessage? packet = get_sensor_message();
                if(packet == null)
                    {
                    log.Warn("Got a null message in Taldalix SendSensorUpdate for {0}",Type.ToString());
                    return;
                    }

                // Only a non-null message gets here; its bytes are wrapped in the subclass's state
                // message type before sending.
                taldalixMessage m = new taldalixMessage(StateMsgType);
                m.binMsg=packet.toBytes();
                taldalixCommMgr.GetInstance().SendToTaldalix(m);
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in SendSensorUpdate. {1}", e.GetType(), e.Message);
                }

            }

        public virtual void SendParamUpdate()
            {
            // There is no try block here, so an exception from sending reaches the caller; the
            // subclasses' get_sensor_param methods catch their own exceptions and return null
            // instead.
            byte[]? packet = get_sensor_param();
            
            if(packet!=null)
                { 
                log.Debug("Sending Param update for {0}",Type.ToString());
                taldalixMessage m = new taldalixMessage(UpdateParamMsgType);
                m.binMsg=packet;
                taldalixCommMgr.GetInstance().SendToTaldalix(m);
                }
            else
                {
                log.Warn("SendParamUpdate not sending NULL param update");
                }
            }

        protected byte[]? ParameterHash()
            {
            try
                {
                Dictionary<string, object> d = SensorManager.GetInstance().arcParamDictToParamDict(ParamDictionary);

                // The placeholder from arcParamDictToParamDict is removed first because
                // Dictionary.Add throws on a duplicate key; the packet name then becomes part of
                // the hashed data.
                d.Remove("mavpackettype");
                d.Add("mavpackettype", ParamPacketType);

                return TaldalixParams.ArcParameters.hashParameter(d);
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in ParameterHash. {1}", e.GetType(), e.Message);
                return null;
                }
            }
        protected virtual long GetSensorStateSequence()
            {
            return Interlocked.Increment(ref SensorSequence);
            }
        }
    }
