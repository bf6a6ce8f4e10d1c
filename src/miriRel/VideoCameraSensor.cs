/*
 * Runs the video camera payload as a sensor. The constructor reads the serial number from the
 * settings and registers three parameters. get_sensor_message and get_sensor_param pack the state
 * and the parameters into TALDALIX camera MAVLink messages, and process_param_message writes
 * incoming parameter values back into ParamDictionary. StartStream and StopStream commands, and
 * StopSensor, all go through SetVideoStreamState, which launches gst-client on Linux and records
 * the outcome in IsStreaming. Both message builders log any exception and return null instead of
 * throwing.
 */
using IxneMex.Mavlink;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace miriRel
    {
    /// <summary>
    /// Video camera payload: reports itself with TALDALIX_SENSOR_CAMERA and starts or stops the video
    /// stream on StartStream/StopStream (SENSOR_CMD StreamVideo), through gst-client as the gimbal does.
    /// </summary>
    class VideoCameraSensor : ISensor
        {
        /// <summary>
        /// Set only by SetVideoStreamState after the launch (or, off Linux, the log line) succeeds,
        /// so it holds the last state that was successfully requested, not whether gst-client is
        /// still running.
        /// </summary>
        public bool IsStreaming { get; private set; } = false;

        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public VideoCameraSensor(int componentId) : base(componentId, SensorType.Camera)
            {
            ParamPacketType = "TALDALIX_PARAM_SENSOR_CAMERA";
            StatusPacketType = "TALDALIX_SENSOR_CAMERA";
            StateMsgType = commMsgTypes.sensorCamera_State;
            UpdateParamMsgType = commMsgTypes.sensorCamera_ParamUpdate;

            // GetConfigString returns the default when the key is absent, so a missing key and a
            // value of literally EMPTY both reach the throw below, and the sensor cannot be built.
            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_VideoCamera", "EMPTY");
            if(SerialNumber.Equals("EMPTY"))
                {
                log.Error("VideoCameraSensor missing serial number!");
                throw (new Exception("VideoCameraSensor missing serial number!"));
                }

            // All three parameters start at 0. get_sensor_param reads them by these exact keys, so
            // a key renamed here makes that method hit KeyNotFoundException, which it logs and
            // turns into null.
            ParamDictionary.Add("AUTO_ACQUIRE", new ParamValues("AUTO_ACQUIRE", 0, default(MAVLink.MAV_PARAM_TYPE), 0, true, 0));
            ParamDictionary.Add("AUTO_UPLOAD", new ParamValues("AUTO_UPLOAD", 0, default(MAVLink.MAV_PARAM_TYPE), 0, true, 0));
            ParamDictionary.Add("IMAGE_DIST", new ParamValues("IMAGE_DIST", 0, default(MAVLink.MAV_PARAM_TYPE), 0, true, 0));
            }

        public override bool Initialize()
            {
            // Initialized is set only once the base setup succeeds; on failure it keeps its old
            // value.
            if(!base.Initialize()) return false;

            Initialized = true;

            return Initialized;
            }

        public override List<SensorCommands> SupportedCommands()
            {
            return new List<SensorCommands>() { SensorCommands.StartStream, SensorCommands.StopStream };
            }

        /// <summary>
        /// Commands other than the two streaming ones fall through and are ignored without a log
        /// line.
        /// </summary>
        public override void ProcessCommand(SensorCommands cmd, object data = null)
            {
            switch(cmd)
                {
                case SensorCommands.StartStream:
                    SetVideoStreamState(true);
                    break;
                case SensorCommands.StopStream:
                    SetVideoStreamState(false);
                    break;
                default:
                    break;
                }
            }

        /// <summary>
        /// Stops the stream first, then clears Initialized, which is what IsShutdown reports.
        /// </summary>
        public override void Shutdown()
            {
            StopSensor();
            Initialized = false;
            }

        /// <summary>
        /// Nothing happens here: the stream starts only on a StartStream command.
        /// </summary>
        public override void StartSensor()
            {
            }

        public override void StopSensor()
            {
            SetVideoStreamState(false);
            }

        public override bool IsShutdown()
            {
            return !Initialized;
            }

        public override TaldalixMessage? get_sensor_message()
            {
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();

                // serial_num is the serial number padded with NUL bytes to 24 characters, so
                // "CAM1" becomes 4 letters followed by 20 zero bytes.
                var camera_msg = new MAVLink.mavlink_taldalix_sensor_camera_t()
                    {
                    flags = MAVLink.TALDALIX_SENSOR_FLAG.AUTOGROUP,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sensorMgr.GetCommandSequence(),
                    time_usec = Utils.epoch_usec(),
                    camera_id = 0
                    };

                camera_msg.param_hash = ParameterHash();

                // A null from ParameterHash drops the whole report, and callers get null, just as
                // they do on an exception below.
                if(camera_msg.param_hash == null)
                    {
                    log.Warn("Invalid Param hash for VideoCamera, skipping sensor message");
                    return null;
                    }

                return new TaldalixMessage()
                    {
                    component_id = (byte)ComponentId,
                    payload = camera_msg,
                    system_id = sensorMgr.GetSysID(),
                    message_id = (uint)MAVLink.MAVLINK_MSG_ID.TALDALIX_SENSOR_CAMERA
                    };
                }
            catch(Exception e)
                {
                // Any failure, including one from SensorManager, is logged with only its type and
                // message (no stack trace) and is reported as null.
                log.Error("Ignoring Unhandled {0} in get_sensor_message. {1}", e.GetType(), e.Message);
                return null;
                }
            }

        public override byte[]? get_sensor_param()
            {
            try
                {
                SensorManager sensorMgr = SensorManager.GetInstance();
                // Used only to frame the packet. The method returns the whole MAVLink frame as
                // bytes, not this object.
                TaldalixMessage msg = new TaldalixMessage();

                // The stored values are narrowed with plain casts: the two auto flags to sbyte and
                // IMAGE_DIST to byte.
                var param_msg = new MAVLink.mavlink_taldalix_param_sensor_camera_t()
                    {
                    command_sequence = sensorMgr.GetCommandSequence(),
                    target_system = sensorMgr.GetSysID(),
                    target_component = (byte)ComponentId,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    auto_acquire = (sbyte)ParamDictionary["AUTO_ACQUIRE"].value,
                    auto_upload = (sbyte)ParamDictionary["AUTO_UPLOAD"].value,
                    image_dist = (byte)ParamDictionary["IMAGE_DIST"].value
                    };

                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_CAMERA, param_msg, sensorMgr.GetSysID());
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in get_sensor_param. {1}", e.GetType(), e.Message);
                return null;
                }
            }

        public override void process_param_message(object arc_params_msg)
            {
            if(arc_params_msg is MAVLink.mavlink_taldalix_param_sensor_camera_t param)
                {
                // The two auto flags are folded to 0 or 1 (a positive value gives 1; zero or a
                // negative value gives 0), while image_dist is stored as received. A message of
                // any other type is ignored.
                ParamDictionary["AUTO_UPLOAD"].value = param.auto_upload > 0 ? 1 : 0;
                ParamDictionary["IMAGE_DIST"].value = param.image_dist;
                ParamDictionary["AUTO_ACQUIRE"].value = param.auto_acquire > 0 ? 1 : 0;
                }
            }

        /// <summary>
        /// IsStreaming changes only once gst-client has been launched, so a failed launch is retried by
        /// the next command.
        /// </summary>
        private void SetVideoStreamState(bool new_state)
            {
            // An equal state returns at once, so a repeated StartStream does not launch a second
            // gst-client.
            if(new_state == IsStreaming)
                return;

            try
                {
                if(OperatingSystem.IsLinux())
                    {
                    // gst-client is started but not waited for, and its exit code is never
                    // checked, so IsStreaming flips as soon as the process launches.
                    Process.Start(new ProcessStartInfo("/usr/local/bin/gst-client", new_state ? "pipeline_play server" : "pipeline_stop server"));
                    }
                else
                    {
                    // Off Linux nothing is launched: the change is only logged, and it is still
                    // recorded below.
                    log.Info("Turning {0} video streaming.", new_state ? "ON" : "OFF");
                    }
                IsStreaming = new_state;
                }
            catch(Exception e)
                {
                // A failed launch, such as a missing gst-client binary, lands here before
                // IsStreaming is set, so the old state stays.
                log.Error("Ignoring Unhandled {0} in SetVideoStreamState. {1}", e.GetType(), e.Message);
                }
            }
        }
    }
