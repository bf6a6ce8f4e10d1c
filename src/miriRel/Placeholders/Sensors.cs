// Compile-only placeholders for the sensor types (GAPS.md §2.1, §2.3, §2.6, §3).
// The sensors helper deletes this file when the real types land.
using System;
using System.Collections.Generic;
using IxneMex.Mavlink;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel
{
    public enum SensorType { Camera, Battery, Flow, Switch, Gripper, ISSMS, PRIVERIO, SuperVolo, CameraGimbal }

    public enum SensorCommands
    {
        Ignore, Enable, Disable, StartStream, StopStream, SensorStateOn, SensorStateOff, GripperGrab, GripperRelease,
        ProcessPicture, Pause, Unpause, InternetCommOff, InternetCommOn, StartAutoAcquire, StopAutoAcquire, Land, TakeOff,
        TrackROI, TakePicture, PanLeft, PanRight, PitchUp, PitchDown, ZoomIn, ZoomOut, StartLiveVideo, StopLiveVideo
    }

    public enum SENSORMGR_CMDS { SensorState, StreamVideo }

    public enum GripperState { Released, Grabbed }

    public enum NvCommands { Take_Snapshot, Set_Sensor, Set_FOV, Set_Laser, Set_Rec_State }

    public enum NvSystemModes { Stow, Pilot, GRR, Nadir, PTC }

    public class ParamValues
    {
        public double value { get; set; }
        public bool inHash { get; set; }
        public ParamValues(string ParamName, double value, MAV_PARAM_TYPE ptype, double scale, bool inHash, float lastAckedValue = 0) => throw new NotImplementedException();
        public void UpdateParam(float newValue) => throw new NotImplementedException();
    }

    public class VideoCameraSensor : ISensor
    {
        public VideoCameraSensor(int componentId) : base(componentId, SensorType.Camera) => throw new NotImplementedException();
        public override List<SensorCommands> SupportedCommands() => throw new NotImplementedException();
        public override void StartSensor() => throw new NotImplementedException();
        public override void StopSensor() => throw new NotImplementedException();
        public override bool IsShutdown() => throw new NotImplementedException();
        public override void ProcessCommand(SensorCommands cmd, object data = null) => throw new NotImplementedException();
        public override TaldalixMessage get_sensor_message() => throw new NotImplementedException();
        public override byte[] get_sensor_param() => throw new NotImplementedException();
        public override void process_param_message(object arc_params_msg) => throw new NotImplementedException();
    }

    public class CameraGimbalSensor_Position
    {
        public float Pan { get; set; }
        public float Pitch { get; set; }
        public float FOV { get; set; }
        public void adjust_gimbal_position(int rollCmd, int pitchCmd, int zoomCmd) => throw new NotImplementedException();
        public void set_gimbal_position(float roll, float pitch, float fov) => throw new NotImplementedException();
        public void UpdatePosition(GimbalSensor.SysReport report, SENSOR_CAMERAGIMBAL_MODE_FLAG mode) => throw new NotImplementedException();
    }
}

namespace miriRel.Devices
{
    public class SFM3300
    {
        public SFM3300(int address, int bus) => throw new NotImplementedException();
        public void StartMeasurements() => throw new NotImplementedException();
        public void ResetDevice() => throw new NotImplementedException();
        public double GetFlowInSlm() => throw new NotImplementedException();
    }
}

namespace miriRel.Devices.Interface
{
}
