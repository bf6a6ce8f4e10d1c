/*
 * Controls the image-processing payload and reports its progress. SensorStateOn and SensorStateOff
 * enable or disable the payload, which also asks the sensor manager to start or stop automatic
 * image acquisition; Pause and Unpause act only while it is active. Each ProcessPicture command
 * that arrives while the payload is active and not paused hands the image file and its position to
 * ProcessImage. The status message reports the active flag and the ImagesProcessed and
 * ItemsDetected counters.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

using NLog;
using IxneMex.Mavlink;
using WorkflowCore.Interface;

namespace miriRel 
{
	/// <summary>
	/// Runs the ML image payload. Each ProcessPicture starts one PRIVERIOWorkflow, but only while the
	/// payload is active and not paused.
	/// </summary>
	public class PRIVERIOSensor: ISensor
	{
		/// <summary>
		/// These counters are not changed anywhere in this class; get_sensor_message only reads
		/// them and casts them to uint.
		/// </summary>
		public int ImagesProcessed;

		public int ItemsDetected;
		private Logger log = NLog.LogManager.GetCurrentClassLogger();

		public bool PayloadActive { get; private set;} = false;

		public bool PayloadPaused { get; private set;} = false;

		/// <summary>
		/// Set by the InternetCommOn and InternetCommOff commands, and starts true.
		/// </summary>
		public bool IsInternetConnected { get; private set; } = true;

		public PRIVERIOSensor(int componentId) : base(componentId, SensorType.PRIVERIO) 
		{
			ParamPacketType = "TALDALIX_PARAM_SENSOR_PRIVERIO";
			StatusPacketType = "TALDALIX_SENSOR_PRIVERIO";
			StateMsgType = commMsgTypes.sensorPRIVERIO_State;
			UpdateParamMsgType = commMsgTypes.sensorPRIVERIO_ParamUpdate;
			// No check for the "EMPTY" default is made here, so a config key that is not set
			// leaves "EMPTY" as the serial sent in every message.
			SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_PRIVERIO", "EMPTY");


			ParamDictionary.Add("CAMERA_INDEX", new ParamValues("CAMERA_INDEX", 0, 0, 0, true));
		}
		public override List<SensorCommands> SupportedCommands()
		{
			return new List<SensorCommands>() 
			{  
				SensorCommands.ProcessPicture,
				SensorCommands.SensorStateOn,
				SensorCommands.SensorStateOff,
				SensorCommands.Pause,
				SensorCommands.Unpause,
				SensorCommands.InternetCommOff,
				SensorCommands.InternetCommOn
				
			};
		}
		public override void StartSensor() 
		{
			// Initializes lazily, so the sensor can be started without a prior Initialize call; a
			// failed Initialize is only logged, and StartSensor still returns normally.
			if( !Initialized ) 
			{
				if( !Initialize() )
					log.Error("Failed to Initialize" );
			}
			log.Info("StartSensor called.");
		}
		public override void StopSensor() 
		{
			log.Info("StopSensor called.");
		}

		public void EnableMLPayload() 
		{
			// Enabling requires initialization; otherwise auto acquire is not started and the
			// payload stays inactive.
			if( !Initialized ) 
			{
				log.Error("Failed to Initialize" );
				return;
			}

			log.Info("EnableMLPayload called.");

			SensorManager.GetInstance().ProcessCommand(SensorCommands.StartAutoAcquire, null);
			PayloadActive = true;
			PayloadPaused = false;
		}

		public void DisableMLPayload() 
		{
			log.Info("DisableMLPayload called.");

			// Disabling has no initialization check, so Shutdown can always call it, and it also
			// clears any pause.
			SensorManager.GetInstance().ProcessCommand(SensorCommands.StopAutoAcquire, null);

			PayloadActive = false;
			PayloadPaused = false;
		}

		public override bool Initialize()
		{
			if( !base.Initialize()) 
			{
				return false;
			}
			// The workflow's directory cleanup runs on every successful initialization, after
			// Initialized is set.
			Initialized = true;

			PRIVERIOWorkflow.CleanupDockerDirectories();
			return true;
		}

		public override void Shutdown() 
		{
			log.Info("Shutdown called.");
			// Auto acquisition is stopped through the sensor manager before the sensor is marked
			// uninitialized.
			DisableMLPayload();
			StopSensor();
			Initialized = false;
		}
		public override bool IsShutdown()
		{
			return !Initialized;
		}

		public override void ProcessCommand(SensorCommands cmd, object data = null)
		{
			switch (cmd)
			{
				case SensorCommands.ProcessPicture:
					// Pictures that arrive while the payload is off or paused are dropped, not
					// queued. The as cast gives null when data is not a string and image-position
					// tuple.
					if( PayloadActive && !PayloadPaused ) 
					{
						ProcessImage(data as Tuple<string, taldalixImagePosition>);
					}
					break;
				case SensorCommands.SensorStateOn:
					EnableMLPayload();
					break;
				case SensorCommands.SensorStateOff:
					DisableMLPayload();
					break;
				case SensorCommands.Unpause:
					// Pause and Unpause are ignored while the payload is inactive, and
					// EnableMLPayload clears the pause flag on each enable.
					if( PayloadActive && PayloadPaused ) 
					{
						PayloadPaused = false;
					}
					break;
				case SensorCommands.Pause:
					if( PayloadActive && !PayloadPaused ) {
						PayloadPaused = true;
					}
					break;
				case SensorCommands.InternetCommOff:
					IsInternetConnected = false;					
					break;
				case SensorCommands.InternetCommOn:
					IsInternetConnected = true;					
					break;
			}
		}
		public override TaldalixMessage get_sensor_message()
		{
			try
			{
				SensorManager manager = SensorManager.GetInstance();
				// state is 1 whenever the payload is active, so a paused payload still reports 1.
				var sensor_msg = new MAVLink.mavlink_taldalix_sensor_priverio_t()
				{
					flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
					state_sequence = GetSensorStateSequence(),		
					command_sequence = manager.GetCommandSequence(), 
					time_usec = Utils.epoch_usec(),
					state = (sbyte)(PayloadActive ? 1 : 0),
					num_images_processed = (uint)ImagesProcessed,
					num_items_detected = (uint)ItemsDetected
				};
				sensor_msg.param_hash = ParameterHash();
				if (sensor_msg.param_hash == null) {
					log.Warn("Invalid Param hash for PRIVERIO, skipping sensor message");
					return null;
				}

				return new TaldalixMessage
				{
					component_id = (byte)ComponentId,
					payload = sensor_msg,
					system_id = manager.GetSysID(),
					message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_PRIVERIO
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
				// CAMERA_INDEX is cast to a byte for the parameter packet; it holds whatever the
				// last PRIVERIO parameter message set, and 0 before any.
				var loc_param_msg = new MAVLink.mavlink_taldalix_param_sensor_priverio_t()
				{
					command_sequence = manager.GetCommandSequence(),
					target_system = manager.GetSysID(),
					target_component = (byte)ComponentId,
					camera_index = (byte)ParamDictionary["CAMERA_INDEX"].value,
					serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),			
				};

				return loc_packet.GenerateMAVLinkPacket( MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_PRIVERIO, loc_param_msg, manager.GetSysID() );

			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}
		public override void process_param_message(object arc_params_msg)
		{
			var msg = arc_params_msg as MAVLink.mavlink_taldalix_param_sensor_priverio_t;
			if( msg != null ) {
				log.Debug("PRIVERIO Param Update: camera_index:{0} ",msg.camera_index);
				// Only PRIVERIO param messages update the camera index; any other type is ignored.
				ParamDictionary["CAMERA_INDEX"].value = msg.camera_index;
			}
		}

		public void ProcessImage(Tuple<string, taldalixImagePosition> ImageInfo)
		{
			log.Debug("ProcessImage called at {0}", ImageInfo.Item2.ToString());
			try
			{
				// An empty filename skips the workflow, while a null one throws on Length inside
				// the try and is only logged.
				string filename = ImageInfo.Item1;
				
				//if image name is not empty process
				if( filename.Length > 0 ) 
				{
					// Each image gets its own PRIVERIOImage, which is passed as the workflow's
					// data.
					PRIVERIOImage priverio_image = new PRIVERIOImage() 
					{
						ImageFile = ImageInfo.Item1,
						Position  = ImageInfo.Item2,
						Upload = false
					};

					log.Info("ProcessImage starting PRIVERIOWorkflow for image {0}", filename);

					// Workflow id "PRIVERIOWorkflow_Id" and version 1 must match the registered
					// definition. The image starts with Upload false.
					WorkflowManager.GetInstance().host.StartWorkflow("PRIVERIOWorkflow_Id", 1, priverio_image);
				}
			}
			catch( Exception ex ) 
			{
				log.Error("Ignoring Unhandled {0} in ProcessImage. {1}", ex.GetType(), ex.Message);
			}
		}
	} // end PRIVERIOSensor
}
