namespace miriRel
    {
    /// <summary>
    /// Payload kinds. A server SENSOR_CMD names a payload by this number in param2 (0 names none,
    /// so the command goes to every payload that supports it). The numbers follow the order of the
    /// TALDALIX_PARAM_SENSOR_* messages in MAVLink.cs.
    /// </summary>
    public enum SensorType
        {
        PRIVERIO = 1,
        Camera = 2,
        Gripper = 3,
        ISSMS = 4,
        Switch = 5,
        Flow = 6,
        Battery = 7,
        CameraGimbal = 8,
        SuperVolo = 9
        }

    /// <summary>
    /// Commands for the payloads. The SENSOR_CMD commands of the sensor manager share their numbers
    /// with each payload's own on/off commands: Enable and Disable reach a switch as SensorStateOn/Off,
    /// a gripper as GripperGrab/Release and PRIVERIO as on/off; StartStream and StopStream reach the
    /// gimbal as StartLiveVideo/StopLiveVideo.
    /// </summary>
    public enum SensorCommands
        {
        Ignore = 0,
        SensorStateOn = 1,
        SensorStateOff = 2,
        Enable = SensorStateOn,
        Disable = SensorStateOff,
        GripperGrab = SensorStateOn,
        GripperRelease = SensorStateOff,
        StartLiveVideo = 3,
        StopLiveVideo = 4,
        StartStream = StartLiveVideo,
        StopStream = StopLiveVideo,
        Pause = 5,
        Unpause = 6,
        ProcessPicture = 7,
        TakePicture = 8,
        InternetCommOff = 9,
        InternetCommOn = 10,
        StartAutoAcquire = 11,
        StopAutoAcquire = 12,
        Land = 13,
        TakeOff = 14,
        TrackROI = 15,
        PanLeft = 16,
        PanRight = 17,
        PitchUp = 18,
        PitchDown = 19,
        ZoomIn = 20,
        ZoomOut = 21
        }

    /// <summary>
    /// param1 of a SENSOR_CMD. param3 is 1 for on and 0 for off.
    /// </summary>
    public enum SENSORMGR_CMDS
        {
        SensorState = 1,
        StreamVideo = 2
        }

    public enum GripperState
        {
        Released = 0,
        Grabbed = 1
        }

    /// <summary>
    /// Command ids of the gimbal's DO_DIGICAM_CONTROL (param1). 0 sets the system mode, 3 selects
    /// the EO or IR sensor ("lw_eo_ir").
    /// </summary>
    public enum NvCommands
        {
        Take_Snapshot = 1,
        Set_Rec_State = 2,
        Set_Sensor = 3,
        Set_FOV = 4,
        Set_Laser = 5
        }

    /// <summary>
    /// System modes as the gimbal's system report gives them (SysReport.systemMode). The mode
    /// commands of set_gimbal_mode carry their own codes. PTC is the report's STARE.
    /// </summary>
    public enum NvSystemModes
        {
        GRR = 2,
        Stow = 3,
        Pilot = 4,
        PTC = 5,
        Nadir = 6
        }
    }
