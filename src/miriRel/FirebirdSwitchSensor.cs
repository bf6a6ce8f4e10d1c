/*
 * Drives a switch through servo output 10 of the flight controller and reports its state.
 * SetSwitchState, reached through the SensorStateOn and SensorStateOff commands, sends a
 * DO_SET_SERVO command with the minimum or maximum pulse width and records the requested state.
 * get_sensor_message reads the servo's reported pulse width back from the autopilot link and turns
 * it into the status parameter before sending it. The status parameter under StatusKey is
 * therefore shared by both paths: the last command sets it, and each successful servo read
 * overwrites it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using NLog;
using IxneMex.Mavlink;
using miriRel.Devices;

namespace miriRel 
{
	internal class FirebirdSwitchSensor: ISensor
	{
		/// <summary>
		/// This is the state this class last commanded, not the state read back from the servo, and
		/// it starts false.
		/// </summary>
		public bool State{ get; private set;}

		private Logger log = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Guards SetSwitchState so that two concurrent commands cannot both pass the
		/// unchanged-state check and send duplicate servo commands.
		/// </summary>
		private object sensor_padlock = new Object();

		private string StatusKey = "FirebireSwitchSensorStatus";
		/// <summary>
		/// MIN and MAX are the pulse widths SetSwitchState sends, and MID is the threshold used
		/// when reading the switch back.
		/// </summary>
		private int servo_MIN = 1100; // [1100,1900] servo pwm min 
		private int servo_MID = 1500;
		private int servo_MAX = 1900;
		

		public FirebirdSwitchSensor(int componentId) : base(componentId, SensorType.Switch) 
		{
			ParamPacketType = "TALDALIX_PARAM_SENSOR_SWITCH";
			StatusPacketType = "TALDALIX_SENSOR_SWITCH";
			StateMsgType = commMsgTypes.sensorFirebirdSwitch_State;
			UpdateParamMsgType = commMsgTypes.sensorFirebirdSwitch_ParamUpdate;
			SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_FirebirdSwitch",  "EMPTY");
			if (SerialNumber.Equals("EMPTY"))
			{
				log.Error("FirebirdSwitchSensor missing serial number!");
				throw new Exception("FirebirdSwitchSensor missing serial number!");
			}
			State = false;
			ParamDictionary.Add(StatusKey, new ParamValues(StatusKey, 0, 0, 0, false));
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
			// Commands other than these two fall through the switch and are ignored.
			switch(cmd) 
			{
				case SensorCommands.SensorStateOn:
					// Commands that arrive before Initialize, or after Shutdown, are logged and
					// dropped without touching the servo.
					if( !Initialized )
					{
						log.Warn("SensorStateOn ignored, payload not initialized.");
						break;
					}
					SetSwitchState(true);
					break;

				case SensorCommands.SensorStateOff:
					if( !Initialized )
					{
						log.Warn("SensorStateOff ignored, payload not initialized.");
						break;
					}
					SetSwitchState(false);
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
			return new List<SensorCommands>() {
			  	SensorCommands.SensorStateOn,
				SensorCommands.SensorStateOff
				};
		}
		public override TaldalixMessage get_sensor_message()
		{
			SensorManager manager = SensorManager.GetInstance();
			ArcSystem sys = Taldalix.GetInstance().arcsoft.arc_system;
			// attempt to read the status value from the arcsoft servo wing output
			try {
				// use mavproxy's servo_output_raw servo10_raw value
				MAVLink.mavlink_servo_output_raw_t servo_msg = (MAVLink.mavlink_servo_output_raw_t)sys.get_message(typeof(MAVLink.mavlink_servo_output_raw_t));
				// With the 1500 threshold, a reading of 1900 gives status 1, while 1500 or 1100
				// gives 0, since only values strictly above the midpoint count as on. When no
				// servo message is available, the status keeps its previous value.
				if (servo_msg != null) {
					log.Debug("get_sensor_message: servo10_raw: {0}", servo_msg.servo10_raw);
					// too function servo off or on depending on if the value is above the mid point or below
					if (servo_msg.servo10_raw > servo_MID) {
						ParamDictionary[StatusKey].value = 1;
					} else {
						ParamDictionary[StatusKey].value = 0;
					}
				}
				else {
					log.Warn("No mavlink_servo_output_raw_t msg available.");
				}
			}
			catch (Exception ex) {
				// A failed read is only logged; the status message is still built below from
				// whatever status value is already stored.
				log.Error("Ignoring  {0} in get_sensor_message. {1}", ex.GetType(), ex.Message);
			}

			try 
			{
				// The status field is the stored parameter value cast to a byte, so it is 0 or 1,
				// as set by the servo read or by SetSwitchState.
				var loc_msg = new MAVLink.mavlink_taldalix_sensor_switch_t()
				{
					flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
					state_sequence = GetSensorStateSequence(),		
					command_sequence = manager.GetCommandSequence(), 
					time_usec = Utils.epoch_usec(),
					status = (byte)ParamDictionary[StatusKey].value
				};
				loc_msg.param_hash = ParameterHash();
				if (loc_msg.param_hash == null) {
					log.Warn("Invalid Param hash for FirebireSwitchSensor, skipping sensor message");
					return null;
				}

				return new TaldalixMessage
				{
					component_id = (byte)ComponentId,
					payload = loc_msg,
					system_id = manager.GetSysID(),
					message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_SWITCH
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
				var loc_param_msg = new MAVLink.mavlink_taldalix_param_sensor_switch_t()
				{
					command_sequence = manager.GetCommandSequence(),
					target_system = manager.GetSysID(),
					target_component = (byte)ComponentId,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
				};

				// As with the other sensors, the parameter packet carries only identity fields;
				// the switch status is not part of it.
				return loc_packet.GenerateMAVLinkPacket( MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SWITCH, loc_param_msg, manager.GetSysID() );

			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}
		public override void process_param_message(object arc_params_msg)
		{
			// Switch parameter updates are only logged and change no parameter.
			if( arc_params_msg is MAVLink.mavlink_taldalix_param_sensor_switch_t ) {
				log.Debug("FirebireSwitchSensor Sensor Param Update Message");
			}
		}

		/// <summary>
		/// Since State starts false, an off request before any on request returns at once and sends
		/// nothing, leaving the servo wherever it was.
		/// </summary>
		public void SetSwitchState(bool ShouldBeOn)
		{
			lock(sensor_padlock) 
			{

				// check to see if thee is a pin change
				if( ShouldBeOn == State ) {
					return;
				}
				
				// send a mavlink command to change SERVO10

				var cmd_packet = new TaldalixMessage();
				// param1 selects servo output 10 and param2 the pulse width: true sends 1900 and
				// false sends 1100. The command targets the autopilot system id read from the
				// arcsoft singleton, component 0.
				var cmd_long_packet = cmd_packet.GenerateMAVLinkPacket(
					MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, 
					new MAVLink.mavlink_command_long_t()
					{
						command = MAVLink.MAV_CMD.DO_SET_SERVO,
						confirmation = 0,
						param1 = 10,		/* servo 10*/
						param2 = (ShouldBeOn == false) ? servo_MIN : servo_MAX,   /* servo min or max */
						param3 = 0.0f,
						param4 = 0.0f,
						param5 = 0.0f,
						param6 = 0.0f,
						param7 = 0.0f,
						target_system = (byte)Taldalix.GetInstance().arcsoft.system_id,
						target_component = 0,
					}, 
					255, 
					0
				);
				// send directly to arc 
				Taldalix.GetInstance().SendToAPM( cmd_long_packet );	

				// State and the status parameter are updated only after SendToAPM returns; if
				// building or sending the packet throws, both keep their old values and the
				// exception leaves this method.
				State = ShouldBeOn;
				ParamDictionary[StatusKey].value = State ? 1 : 0;
			}
		}
	}
}
