/*
 * Defines the battery sensor that the sensor manager drives through the ISensor overrides. The
 * constructor reads the serial from configuration and registers four parameters, and Initialize
 * and Shutdown toggle Initialized. get_sensor_message and get_sensor_param build the outgoing
 * status and parameter packets. The status message carries literal battery values; only the
 * sequences, time stamp and parameter hash change between calls. Commands and incoming parameter
 * messages are accepted but do nothing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using NLog;
using IxneMex.Mavlink;
using WorkflowCore.Interface;

namespace miriRel 
{
	internal class BatterySensor: ISensor
	{
		private Logger log = NLog.LogManager.GetCurrentClassLogger();

		public BatterySensor(int componentId) : base(componentId, SensorType.Battery) 
		{
			ParamPacketType = "TALDALIX_PARAM_SENSOR_BATTERY";
			StatusPacketType = "TALDALIX_SENSOR_BATTERY";
			StateMsgType = commMsgTypes.sensorBattery_State;
			UpdateParamMsgType = commMsgTypes.sensorBattery_ParamUpdate;
			// The "EMPTY" default marks a config key that is not set, so construction fails with
			// an exception rather than producing a sensor without a serial.
			SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_Battery",  "EMPTY");
			if (SerialNumber.Equals("EMPTY"))
			{
				log.Error("BatterySensor missing serial number!");
				throw new Exception("BatterySensor missing serial number!");
			}
			// All four parameters start at zero, and nothing else in this class writes them.
			ParamDictionary.Add("CURRENT", new ParamValues("CURRENT", 0, 0, 0, false) );
			ParamDictionary.Add("VOLTAGE", new ParamValues("VOLTAGE", 0, 0, 0, false) );
			ParamDictionary.Add("SOC", new ParamValues("SOC", 0, 0, 0, false) );
			ParamDictionary.Add("TTG", new ParamValues("TTG", 0, 0, 0, false) );
		}
		public override bool Initialize()
		{
			// Initialized is set only after the base initialization succeeds; a false from the
			// base leaves it untouched.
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
			// Shutdown state comes only from Initialized, which Shutdown() clears.
			return !Initialized;
		}
		/// <summary>
		/// The list is empty, so the sensor advertises no commands, which matches the empty
		/// ProcessCommand.
		/// </summary>
		public override List<SensorCommands> SupportedCommands()
		{
			return new List<SensorCommands>() {};
		}
		public override TaldalixMessage get_sensor_message()
		{
			try
			{
				SensorManager manager = SensorManager.GetInstance();
				// PadRight only pads, so a ten-character serial becomes 24 bytes: ten ASCII bytes
				// followed by fourteen zero bytes.
				var loc_msg = new MAVLink.mavlink_taldalix_sensor_battery_t()
				{
					flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
					state_sequence = GetSensorStateSequence(),		
					command_sequence = manager.GetCommandSequence(), 
					time_usec = Utils.epoch_usec(),
					current = 1200,
					voltage = 1200,
					ttg = 60,
					soc = 98,
					alarm = 0,
					alarm_reason = 0,
					current_consumed = 0,
					error = 0,
					temp = 0
					
				};
				// A null hash drops the whole status message, and the caller gets null, just as
				// when an exception is caught below.
				loc_msg.param_hash = ParameterHash();
				if (loc_msg.param_hash == null) {
					log.Warn("Invalid Param hash for Battery, skipping sensor message");
					return null;
				}

				return new TaldalixMessage
				{
					component_id = (byte)ComponentId,
					payload = loc_msg,
					system_id = manager.GetSysID(),
					message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_BATTERY
				};
			}
			catch (Exception ex)
			{
				// Any exception, including one from the singletons, is logged and turned into a
				// null result instead of propagating.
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
				var loc_param_msg = new MAVLink.mavlink_taldalix_param_sensor_battery_t()
				{
					command_sequence = manager.GetCommandSequence(),
					target_system = manager.GetSysID(),
					target_component = (byte)ComponentId,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
				};

				// The parameter packet holds only identity fields (sequence, target system and
				// component, serial); none of the four battery parameters is sent.
				return loc_packet.GenerateMAVLinkPacket( MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_BATTERY, loc_param_msg, manager.GetSysID() );

			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}
		public override void process_param_message(object arc_params_msg)
		{
		}
	} // end BatterySensor
}
