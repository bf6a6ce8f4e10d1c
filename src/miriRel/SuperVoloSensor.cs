/*
 * Reports the SuperVolo sensor's state from telemetry the arc system has received. Each state
 * message reads the latest system status, RPM and battery status messages and copies into the
 * message whatever is present. It also caches voltage, charge, fuel and consumption in
 * ParamDictionary, so later messages can fall back on the cached values when a battery message is
 * absent or has another id. On Windows, fixed values are used instead. The parameter packet
 * carries only routing fields and the serial.
 */
using MathNet.Numerics;
using IxneMex.Mavlink;
using System;
using System.Collections.Generic;
using System.Text;

namespace miriRel
    {
    public class SuperVoloSensor : ISensor
        {
        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public SuperVoloSensor(int componentId) : base(componentId, SensorType.SuperVolo)
            {
            ParamPacketType = "TALDALIX_PARAM_SENSOR_SUPERVOLO";
            StatusPacketType = "TALDALIX_SENSOR_SUPERVOLO";
            StateMsgType = commMsgTypes.sensorSuperVolo_State;
            UpdateParamMsgType = commMsgTypes.sensorSuperVolo_ParamUpdate;

            SerialNumber = taldalixConfig.GetInstance().GetConfigString("Sensor_Serial_Number_SuperVolo", "EMPTY");

            // Construction fails when the serial key is missing; StartSensors logs the exception
            // and leaves this payload out, though its component id is already spent.
            if(SerialNumber.Equals("EMPTY"))
                {
                log.Error("SuperVoloSensor missing serial number!");
                throw (new Exception("SuperVoloSensor missing serial number!"));
                }

            // All four entries have inHash false, so they act only as caches and never change the
            // parameter hash; each starts at 0.
            ParamDictionary.Add("BATTERY_VOLTAGE",
                new ParamValues("BATTERY_VOLTAGE", 0, default(MAVLink.MAV_PARAM_TYPE), 0, false, 0f));
            ParamDictionary.Add("BATTERY_SOC",
                new ParamValues("BATTERY_SOC", 0, default(MAVLink.MAV_PARAM_TYPE), 0, false, 0f));
            ParamDictionary.Add("BATTERY_CONSUMED",
               new ParamValues("BATTERY_CONSUMED", 0, default(MAVLink.MAV_PARAM_TYPE), 0, false, 0f));
            ParamDictionary.Add("FUEL_LEVEL",
                new ParamValues("FUEL_LEVEL", 0, default(MAVLink.MAV_PARAM_TYPE), 0, false, 0f));
            }

        public override bool Initialize()
            {
            if(!base.Initialize()) return false;

            Initialized = true;

            return Initialized;
            }

        public override List<SensorCommands> SupportedCommands()
            {
            // Listing Land and TakeOff makes broadcasts of those commands count this payload as a
            // consumer in SensorManager.ProcessCommand.
            return new List<SensorCommands>() { SensorCommands.Land, SensorCommands.TakeOff };
            }

        public override void ProcessCommand(SensorCommands cmd, object? data = null)
            {
            if(cmd == SensorCommands.TakeOff)
                {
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

        public override TaldalixMessage? get_sensor_message()
            {
            // These two lookups sit outside the try block, so an exception from them reaches
            // SendState, which logs it.
            SensorManager sensorMgr = SensorManager.GetInstance();
            ArcSystem sys = Taldalix.GetInstance().arcsoft.arc_system;

            try
                {
                // A null arc system yields null, which SendState logs as a null message.
                if(sys == null)
                    return null;

                //these might be null anyway...
                MAVLink.mavlink_sys_status_t sys_status = sys.get_message(typeof(MAVLink.mavlink_sys_status_t)) as MAVLink.mavlink_sys_status_t;
                // Each as cast gives null when get_message returns nothing or another type, and
                // each block below checks for that before reading.
                MAVLink.mavlink_rpm_t rpm = sys.get_message(typeof(MAVLink.mavlink_rpm_t)) as MAVLink.mavlink_rpm_t;
                MAVLink.mavlink_battery_status_t batt = sys.get_message(typeof(MAVLink.mavlink_battery_status_t)) as MAVLink.mavlink_battery_status_t;

                // Unlike the other payloads in this code, this message sets VERIFIED_CLOSED and
                // PINS_POSITIVE rather than AUTOGROUP; fields not set below stay 0.
                var svolo_msg = new MAVLink.mavlink_taldalix_sensor_supervolo_t()
                    {
                    flags = MAVLink.TALDALIX_SENSOR_FLAG.VERIFIED_CLOSED | MAVLink.TALDALIX_SENSOR_FLAG.PINS_POSITIVE,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0')),
                    state_sequence = GetSensorStateSequence(),
                    command_sequence = sensorMgr.GetCommandSequence(),
                    time_usec = Utils.epoch_usec()
                    };

                // The Windows branch skips telemetry and the caches, so there the FUEL_LEVEL and
                // BATTERY_CONSUMED entries keep their starting 0.
                if(OperatingSystem.IsWindows())
                    {
                    svolo_msg.fuel_level = 15;
                    svolo_msg.charge_rate = -500;
                    svolo_msg.motor_rpm = 3600;
                    }
                else//linux only - processor is there on the box, simulated elsewhere
                    {
                    if(rpm != null)
                        {
                        // The cast to ushort drops any fraction, so an RPM of 3599.7 is sent as
                        // 3599.
                        svolo_msg.motor_rpm = (ushort)rpm.rpm1;
                        }

                    if(sys_status != null)
                        {
                        // Voltage and remaining charge are only cached here; charge_rate takes
                        // current_battery directly, and without a system status message it stays
                        // 0.
                        ParamDictionary["BATTERY_VOLTAGE"].UpdateParam((float)sys_status.voltage_battery);
                        ParamDictionary["BATTERY_SOC"].UpdateParam((float)sys_status.battery_remaining);
                        svolo_msg.charge_rate = sys_status.current_battery;
                        }

                    if(batt != null)
                        {
                        // A battery message with id 1 and a known remaining (not -1) updates the
                        // fuel cache. Anything else reports the last cached fuel level.
                        if(batt.id == 1 && batt.battery_remaining >= 0)
                            {//fuel battery status
                            // battery_remaining was checked to be non-negative above, so the byte
                            // cast only sees 0 or more.
                            svolo_msg.fuel_level = (byte)batt.battery_remaining;
                            ParamDictionary["FUEL_LEVEL"].UpdateParam((float)batt.battery_remaining);
                            }
                        else
                            {
                            // Math.Round uses banker's rounding by default, so a cached 12.5
                            // becomes 12 and 13.5 becomes 14.
                            svolo_msg.fuel_level = (byte)Math.Round(ParamDictionary["FUEL_LEVEL"].value);
                            }

                        // A battery message with id 0 carries consumption. The value is cast to
                        // short and then negated, so 120 is sent as -120. Any other id reports the
                        // last cached consumption, negated the same way.
                        if(batt.id == 0)
                            {//battery current battery status
                            // current_consumed is cached before the cast so the fallback branches
                            // can reuse the last reported value.
                            ParamDictionary["BATTERY_CONSUMED"].UpdateParam((float)batt.current_consumed);
                            svolo_msg.current_consumed = (short)batt.current_consumed;
                            svolo_msg.current_consumed *= -1;
                            }
                        else
                            {
                            svolo_msg.current_consumed = (short)Math.Round(ParamDictionary["BATTERY_CONSUMED"].value);
                            svolo_msg.current_consumed *= -1;
                            }
                        }
                    else
                        {
                        // With no battery message, fuel and consumption fall back to the last
                        // cached values, which are 0 before any update; consumption is negated as
                        // above.
                        svolo_msg.fuel_level = (byte)Math.Round(ParamDictionary["FUEL_LEVEL"].value);

                        // This path also runs when only a system status or RPM message is present.
                        svolo_msg.current_consumed = (short)Math.Round(ParamDictionary["BATTERY_CONSUMED"].value);
                        svolo_msg.current_consumed *= -1;
                        }


                    }

                // A null hash is logged and the message is skipped.
                svolo_msg.param_hash = ParameterHash();

                if(svolo_msg.param_hash == null)
                    {
                    log.Warn("Invalid Param hash for SuperVolo, skipping sensor message");
                    return null;
                    }


                // As in the other payloads, the struct is wrapped with this component id and the
                // system id, and SendState then serializes it.
                return new TaldalixMessage()
                    {
                    component_id = (byte)ComponentId,
                    payload = svolo_msg,
                    system_id = sensorMgr.GetSysID(),
                    message_id = svolo_msg.MsgID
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

                // Unlike the state message, this packet reads no telemetry, so it can be built
                // even when the arc system has no data.
                var param_msg = new MAVLink.mavlink_taldalix_param_sensor_supervolo_t()
                    {
                    command_sequence = sensorMgr.GetCommandSequence(),
                    target_system = sensorMgr.GetSysID(),
                    target_component = (byte)ComponentId,
                    serial_num = Encoding.ASCII.GetBytes(SerialNumber.PadRight(24, '\0'))
                    };

                return msg.GenerateMAVLinkPacket(MAVLink.MAVLINK_MSG_ID.TALDALIX_PARAM_SENSOR_SUPERVOLO, param_msg, sensorMgr.GetSysID());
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
