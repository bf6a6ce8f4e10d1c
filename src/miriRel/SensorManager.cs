/*
 * Owns the sensor payloads. On first GetInstance it builds one payload per name in the
 * OnboardSensors setting, gives each a component id and starts it; a one-shot timer then sends
 * every payload's state each interval and re-arms itself. Commands and parameter messages are
 * routed to payloads by component id, or, for commands with id 0, to every payload that lists the
 * command. The _padlock lock guards the instance, the payload dictionary, the id counter and the
 * timer ticks. ShutdownSensors stops everything, and Shutdown drops the instance so the next
 * GetInstance starts over.
 */
using IxneMex.Mavlink;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;

namespace miriRel
    {
    public class SensorManager
        {
        NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region ctor
        private static SensorManager? _instance = null;
        private static readonly object _padlock = new object();

        /// <summary>
        /// Keyed by component id; the Dictionary.Add in AddSensor throws on a repeated id, and
        /// StartSensors logs that for the name being built.
        /// </summary>
        private Dictionary<int,ISensor> sensors = new Dictionary<int,ISensor>();
        /// <summary>
        /// Static, so it is not reset when Shutdown discards the instance; a manager built
        /// afterwards continues numbering where the old one stopped.
        /// </summary>
        private  static int NextCompId = 25;

        System.Timers.Timer SensorStateTimer;

        bool _initialized = false;

        private SensorManager() 
            {
            SensorStateTimer = new System.Timers.Timer();
            // The interval comes from the comm mode at construction; only SetStateInterval changes
            // it later.
            SensorStateTimer.Interval = (taldalixCommMgr.GetInstance().CurrentCOMMMode == MAVLink.COMM_INTERFACE.SATELLITE) 
                ? Taldalix.GetInstance().satellite_state_interval : Taldalix.GetInstance().cellular_state_interval;
            SensorStateTimer.Elapsed += SensorStatusTimerElapsed;
            SensorStateTimer.Enabled = false;
            SensorStateTimer.AutoReset= false;//manual to force short pause between for safety of asyn tasks sharing padlocked data
            SensorStateTimer.Enabled = true;
            }
        ~SensorManager() { ShutdownSensors(); }

        public static SensorManager GetInstance()
            {
            lock(_padlock)
                {
                if(_instance == null)
                    {
                    // GetInstance holds _padlock while it constructs and starts the sensors, and
                    // the tick handler takes the same lock, so a tick that fires during startup
                    // waits and then sees _initialized set. The nested locks in AddSensor and
                    // NextComponentId work because the lock is reentrant on one thread.
                    _instance = new SensorManager();
                    if(!_instance._initialized)
                        {
                        _instance.StartSensors();
                        _instance._initialized = true;
                        }
                    }
                return _instance;
                }
            }

        public void SetStateInterval(int interval_in_msec)
            {
            // Calling the handler directly sends every state at once and re-arms the timer; the
            // null sender and arguments are never read.
            SensorStateTimer.Interval = interval_in_msec;
            SensorStatusTimerElapsed(null, null);
            }
        #endregion

        #region outside stuff
        private void SensorStatusTimerElapsed(Object sender, ElapsedEventArgs e)
            {
            try
                {
                lock(_padlock)
                    {
                    // After ShutdownSensors a late tick (or a held reference) sends nothing: no
                    // fresh manager is built and the disposed timer is not re-armed.
                    if(!_initialized) return;
                    // SendState is called on each payload in turn while the lock is held; it
                    // builds its message through GetInstance, which takes _padlock again on the
                    // same thread without blocking.
                    foreach(KeyValuePair<int, ISensor> kvp in sensors)
                        {
                        OperatingSystem.IgnoreErrors(()=>
                            {
                            kvp.Value.SendState();
                            });
                        }
                    }
                }
            catch(Exception x)
                {
                log.Error("Ignoring Unhandled {0} in SensorStatusTimerElapsed. {1}", x.GetType(), x.Message);
                }
            finally
                {
                lock(_padlock)
                    {
                    // Re-arming only after the sends finish means ticks never overlap and each
                    // interval is measured from the end of the previous send.
                    if(_initialized) SensorStateTimer.Enabled = true;//restart when done!
                    }
                }
            }

        private void AddSensor(ISensor sensor)
            {
            // Initialize runs before the payload is listed, so no tick or command can reach it
            // first; its return value does not decide whether the payload is added.
            sensor.Initialize();
            lock(_padlock)
                {
                sensors.Add(sensor.ComponentId, sensor);
                }
            }

        public ISensor? GetSensorByType(SensorType t)
            {
            // This and GetSensorByCompId walk the dictionary under the lock, so Shutdown cannot
            // clear it meanwhile, and return the first match or null.
            lock(_padlock)
                {
                foreach(KeyValuePair<int, ISensor> kvp in sensors)
                    {
                    if(kvp.Value.Type == t)
                        return kvp.Value;
                    }
                }

            return null;
            }

        public ISensor? GetSensorByCompId(int id)
            {
            lock(_padlock)
                {
                foreach(var sensor in sensors)
                    {
                    if(sensor.Value.ComponentId == id)
                        return sensor.Value;
                    }
                }

            return null;
            }

        public static List<string> GetSensorSerialNumbers()
            {
            // Missing keys read as an empty string and are left out, so the list holds only
            // configured serials, in this key order.
            string[] keys = { "Sensor_Serial_Number_Battery", "Sensor_Serial_Number_Camera", "Sensor_Serial_Number_PRIVERIO",
                              "Sensor_Serial_Number_FireBirdSwitch", "Sensor_Serial_Number_Flow","Sensor_Serial_Number_Gripper",
                              "Sensor_Serial_Number_ISSMS","Sensor_Serial_Number_VideoCamera" , "Sensor_Serial_Number_Switch", "Sensor_Serial_Number_CameraGimbal"};

            List<string> serial_numbers = new List<string>();

            taldalixConfig c = taldalixConfig.GetInstance();
            foreach(var key in keys)
                {
                string val = c.GetConfigString(key, "");
                if(!string.IsNullOrEmpty(val))
                    {
                    serial_numbers.Add(val);
                    }
                }

            return serial_numbers;
            }

        /// <summary>
        /// A non-zero target_comp_id goes straight to that payload without checking
        /// SupportedCommands; zero broadcasts to every payload that lists cmd, and one payload
        /// throwing does not stop the rest.
        /// </summary>
        public void ProcessCommand(SensorCommands cmd , object? data=null, byte target_comp_id=0)
            {
            try
                {
                int processed = 0;
                if(target_comp_id != 0)
                    {
                    // target_comp_id is a byte, so only ids up to 255 can be addressed here.
                    ISensor? s = GetSensorByCompId(target_comp_id);
                    if(s != null)
                        {
                        s.ProcessCommand(cmd, data);
                        }
                    else
                        {
                        log.Warn("Sensor not found to process {0} for component {1}.", cmd.ToString(), target_comp_id);
                        }
                    }
                else
                    {
                    foreach(KeyValuePair<int, ISensor> kvp in sensors)
                        {
                        try
                            {
                            if(kvp.Value.SupportedCommands().Contains(cmd))
                                {
                                // processed is counted before the call, so a payload that throws
                                // still counts as a consumer.
                                processed++;
                                kvp.Value.ProcessCommand(cmd, data);
                                }
                            }
                        catch(Exception e)
                            {
                            log.Error("Ignoring Unhandled {0} in ProcessCommand from {2}. {1}", e.GetType(), Utils.Detail(e), kvp.Value.Type);
                            }
                        }

                    if(processed == 0)
                        {
                        // sensors.Count counts all listed payloads, not just those that support
                        // cmd.
                        log.Info("ProcessCommand found no consumer for the {0} command. NumPayloads:{1}", cmd.ToString(), sensors.Count);
                        }

                    }
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in ProcessCommand. {1}", e.GetType(), e.Message);
                }
            }
        #endregion

        #region sensor life
        private void StartSensors()
            {
            // This throw happens before the try block, so it reaches the caller instead of being
            // logged.
            if(sensors.Count != 0 )
                throw (new Exception("Can not call StartSensors more than once!"));
            
            // Names are trimmed, so "GRIPPER, SWITCH" names two payloads. An empty config value
            // yields one empty name, which is logged as unknown.
            string[] names = taldalixConfig.GetInstance().GetConfigString("OnboardSensors", "").Split(",");

            try
                {
                foreach(string name in names)
                    {
                    // An id is taken before the name is checked, so an unknown or failing entry
                    // still uses one: GRIPPER,FOO,SWITCH gives the gripper 25, spends 26 on FOO
                    // and gives the switch 27.
                    int componentId = NextComponentId();
                    try
                        {
                        switch(name.Trim().ToUpper())
                            {
                            case "GRIPPER":
                                AddSensor(new GripperPayload(componentId));
                                break;

                            case "SWITCH":
                                AddSensor(new SwitchSensor(componentId));
                                break;

                            case "FIREBIRDSWITCH":
                                AddSensor(new FirebirdSwitchSensor(componentId));
                                break;

                            case "VIDEOCAMERA":
                                AddSensor(new VideoCameraSensor(componentId));
                                break;

                            case "PRIVERIO":
                                AddSensor(new PRIVERIOSensor(componentId));
                                break;

                            case "ISSMS":
                                AddSensor(new ISSMSSensor(componentId));
                                break;

                            case "FLOW":
                                AddSensor(new FlowSensor(componentId));
                                break;
                             
                            case "BATTERY":
                                AddSensor(new BatterySensor(componentId));
                                break;

                            case "GIMBAL":
                                AddSensor(new GimbalSensor(componentId));
                                break;

                            case "SUPERVOLO":
                                AddSensor(new SuperVoloSensor(componentId));
                                break;

                            default:
                                // Unknown names land in the catch just below, so one bad entry is
                                // logged and the rest are still built.
                                throw (new Exception(String.Format("Could not find sensor {0}",name)));
                            }
                        }
                    catch(Exception e)
                        {
                        log.Error("Ignoring Unhandled {0} trying to construct / add senor {1}. {2}", e.GetType(), name, e.Message);
                        }
                    }

                // Payloads are started only after all of them are built; a start failure is logged
                // and the payload stays listed.
                foreach(var x in sensors)
                    {
                    try
                        {
                        x.Value.StartSensor();
                        }
                    catch(Exception e)
                        {
                        log.Error("Ignoring Unhandled {0} starting sensor {1}. {2}", e.GetType(), x.Value.Type, e.Message);
                        }
                    }

                this._initialized = true;
                }
            catch(Exception e)
                {
                log.Error("Ignoring Unhandled {0} in StartSensors(). {1}", e.GetType(), e.Message);
                }
            }

        public int NextComponentId()
            {
            lock(_padlock)
                {
                return NextCompId++;
                }
            }

        public void ShutdownSensors()
            {

            lock(_padlock)
                {

                // Clearing _initialized under the lock makes a running or queued tick return early
                // and not re-arm the timer, which is disposed below.
                SensorStateTimer.Stop();
                _initialized = false;

                foreach(var x in sensors)
                    {
                    log.Info("Shutting down {0} sensor.",x.Value.GetType().ToString());
                    OperatingSystem.IgnoreErrors(()=>
                        {
                        x.Value.Shutdown();
                        });
                    }

                // After Clear, GetSensorByType, GetSensorByCompId and parameter messages find
                // nothing on this manager.
                sensors.Clear();

                SensorStateTimer.Dispose();
                }
            }

        public static void Shutdown()
            {
            if(SensorManager._instance == null) return;

            SensorManager._instance.ShutdownSensors();
            // With the instance gone, the next GetInstance builds a fresh manager with a new timer
            // and reads OnboardSensors again.
            SensorManager._instance = null;
            }
        #endregion

        #region legacy data
        /// <summary>
        /// This and GetSysID read from the Taldalix singleton on every call, so each message picks
        /// up the current values.
        /// </summary>
        internal uint GetCommandSequence()
            {
            return Taldalix.GetInstance().arcsoft.command_sequence;
            }

        public byte GetSysID()
            {
            return (byte)Taldalix.GetInstance().MySysID;
            }

        public Dictionary<string, object> arcParamDictToParamDict(Dictionary<string, ParamValues> arcParams)
            {
            List<string> keys = arcParams.Keys.ToList();
            Dictionary<string, object> d = new Dictionary<string, object>();
            foreach(string key in keys)
                {
                // Only entries flagged inHash are copied; TryAdd keeps the first value for a key,
                // and the mavpackettype placeholder is added only if no copied entry already uses
                // that name.
                if(arcParams[key].inHash)
                    d.TryAdd(key, arcParams[key].value);
                }

            d.TryAdd("mavpackettype", "UNKNOWN");

            return d;
            }


        #endregion

        public void process_param_message(byte componentId, Object arc_params_msg)
            {
            ISensor? s = GetSensorByCompId(componentId);

            // An unknown component id gives null here: the message is logged and dropped.
            if(s == null)
                {
                log.Warn("Sensor not found to process param message for component {0}.", componentId);
                return;
                }
            s.process_param_message(arc_params_msg);
            }

        }
    }
