using System;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel
    {
    /// <summary>
    /// The gimbal position commanded in manual mode, in degrees: pan, pitch and field of view.
    /// Each step command moves it by one step; zooming in narrows the field of view.
    /// </summary>
    public class CameraGimbalSensor_Position
        {
        const float PanStep = 5;
        const float PitchStep = 5;
        const float FovStep = 5;
        const float FovMin = 1;
        const float FovMax = 65;

        public float Pan { get; set; }
        public float Pitch { get; set; }
        public float FOV { get; set; } = FovMax;

        public void adjust_gimbal_position(int rollCmd, int pitchCmd, int zoomCmd)
            {
            Pan += rollCmd * PanStep;
            Pitch = Math.Clamp(Pitch + pitchCmd * PitchStep, -90, 90);
            FOV = Math.Clamp(FOV - zoomCmd * FovStep, FovMin, FovMax);
            }

        public void set_gimbal_position(float roll, float pitch, float fov)
            {
            Pan = roll;
            Pitch = pitch;
            FOV = fov;
            }

        /// <summary>
        /// Outside manual mode the position follows the gimbal's system report, so manual steps start
        /// from where the gimbal points. A report without a field of view (none received) is ignored.
        /// </summary>
        public void UpdatePosition(GimbalSensor.SysReport report, SENSOR_CAMERAGIMBAL_MODE_FLAG mode)
            {
            if(mode == SENSOR_CAMERAGIMBAL_MODE_FLAG.SENSOR_CAMERAGIMBAL_MODE_MANUAL || report.fov <= 0)
                return;

            set_gimbal_position(report.roll, report.pitch, report.fov);
            }

        public override string ToString()
            {
            return string.Format("Pan:{0} Pitch:{1} FOV:{2}", Pan, Pitch, FOV);
            }
        }
    }
