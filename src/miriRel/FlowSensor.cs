/*
 * Wraps an SFM3300 flow device as a sensor. On non-Windows systems the constructor creates the
 * device, StartSensor starts its measurements, and StopSensor and Shutdown reset it.
 * get_sensor_message reads the current flow into the status message. The SETPOINT parameter
 * travels the other way: it is stored from incoming parameter messages and echoed back by
 * get_sensor_param. On Windows no device object exists, so every device call is skipped and the
 * reported flow stays zero.
 */
using System;
using System.Text;
using System.Collections.Generic;
using NLog;
using IxneMex.Mavlink;
using miriRel.Devices;

namespace miriRel 
{
	internal class FlowSensor: ISensor
	{
		private Logger log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// This is null on Windows, and every use checks for null first.
		/// </summary>
		private SFM3300 flowSensor;

		public FlowSensor(int componentId) : base(componentId, SensorType.Flow) 
		{
			ParamPacketType = "TALDALIX_PARAM_SENSOR_FLOW";
			StatusPacketType = "TALDALIX_SENSOR_FLOW";
			StateMsgType = commMsgTypes.sensorFlow_State;
			UpdateParamMsgType = commMsgTypes.sensorFlow_ParamUpdate;
			SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_Flow",  "EMPTY");
			if (SerialNumber.Equals("EMPTY"))
			{
				log.Error("FlowSensor missing serial number!");
				throw new Exception("FlowSensor missing serial number!");
			}
			// SETPOINT is the only parameter this class changes, through process_param_message;
			// ACTUAL is registered, but the measured flow goes straight into the message instead.
			ParamDictionary.Add("ACTUAL", new ParamValues("ACTUAL", 0, 0, 0, false) );
			ParamDictionary.Add("SETPOINT", new ParamValues("SETPOINT", 0, 0, 0, true) );

			if (!OperatingSystem.IsWindows()) {
				flowSensor = new SFM3300(64, 1);
			}
		}
		public override bool Initialize()
		{
			if( !base.Initialize()) 
			{
				return false;
			}
			Initialized = true;
			return Initialized;
		}

		//virtual functions to inhert 
		public override void ProcessCommand(SensorCommands cmd, Object data = null)
		{
		}
		/// <summary>
		/// Shutdown resets the device as StopSensor does, and also clears Initialized so that
		/// IsShutdown reports true.
		/// </summary>
		public override void Shutdown()
		{
			if (flowSensor != null) {
				flowSensor.ResetDevice();
			}
			Initialized = false;
		}

		public override void StartSensor()
		{
			if (flowSensor != null) {
				flowSensor.StartMeasurements();
			}
		}

		public override void StopSensor()
		{
			if (flowSensor != null) {
				flowSensor.ResetDevice();
			}
		}

		public override bool IsShutdown()
		{
			return !Initialized;
		}
		public override List<SensorCommands> SupportedCommands()
		{
			return new List<SensorCommands>() {};
		}
		public override TaldalixMessage get_sensor_message()
		{
			try
			{
				SensorManager manager = SensorManager.GetInstance();
				var loc_msg = new MAVLink.mavlink_taldalix_sensor_flow_t()
				{
					flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
					state_sequence = GetSensorStateSequence(),		
					command_sequence = manager.GetCommandSequence(), 
					time_usec = Utils.epoch_usec()
				};

				// The reading from GetFlowInSlm is scaled by 1000 and truncated toward zero, so
				// 2.5 becomes 2500 and 2.5004 also becomes 2500.
				if (flowSensor != null) {
					loc_msg.actual = (int)(flowSensor.GetFlowInSlm() * 1000);
				}
				loc_msg.param_hash = ParameterHash();
				if (loc_msg.param_hash == null) {
					log.Warn("Invalid Param hash for Flow, skipping sensor message");
					return null;
				}

				return new TaldalixMessage
				{
					component_id = (byte)ComponentId,
					payload = loc_msg,
					system_id = manager.GetSysID(),
					message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_FLOW
				};
			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in get_sensor_message. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}
		public override byte[] get_sensor_param()
		{
			try
			{
				SensorManager manager = SensorManager.GetInstance();
				var loc_packet = new TaldalixMessage();
				// The setpoint sent back is whatever the last parameter message stored, cast to
				// int; before any update it is 0.
				var loc_param_msg = new MAVLink.mavlink_taldalix_param_sensor_flow_t()
				{
					command_sequence = manager.GetCommandSequence(),
					target_system = manager.GetSysID(),
					target_component = (byte)ComponentId,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
					setpoint = (int)ParamDictionary["SETPOINT"].value
					
				};

				return loc_packet.GenerateMAVLinkPacket( MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_FLOW, loc_param_msg, manager.GetSysID() );

			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}
		public override void process_param_message(object arc_params_msg)
		{
			// Messages of any other type give null from the as cast and are ignored, leaving the
			// stored setpoint unchanged.
			var msg = arc_params_msg as MAVLink.mavlink_taldalix_param_sensor_flow_t;
			if ( msg != null ) {
					ParamDictionary["SETPOINT"].value = msg.setpoint;
			}
		}
	}
}
