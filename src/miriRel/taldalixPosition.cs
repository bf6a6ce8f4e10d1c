using System;
using IxneMex.Mavlink;

namespace miriRel
{
    /// <summary>
    /// A point on the earth: latitude and longitude in degrees, altitude in metres.
    /// GroundASL is the ground height above sea level when known, NaN otherwise.
    /// </summary>
    public class taldalixPosition
    {
        public double lat { get; set; }
        public double lon { get; set; }
        public double alt { get; set; }
        public double GroundASL { get; set; } = double.NaN;

        public taldalixPosition(double lat, double lon, double alt)
        {
            this.lat = lat;
            this.lon = lon;
            this.alt = alt;
        }

        // HOME_POSITION carries degE7 and millimetres above sea level.
        public taldalixPosition(MAVLink.mavlink_home_position_t home)
            : this(home.latitude / 1e7, home.longitude / 1e7, home.altitude / 1000.0)
        {
        }

        public override string ToString()
        {
            return string.Format("Lat:{0:F7} Lon:{1:F7} Alt:{2:F1}", lat, lon, alt);
        }
    }

    /// <summary>
    /// Where an image was taken: the camera's latitude and longitude in degrees, its height above
    /// the ground in metres, the heading of the image's top edge in degrees from north, and the
    /// capture time (UTC).
    /// </summary>
    public class taldalixImagePosition
    {
        public double lat { get; set; }
        public double lon { get; set; }
        public double alt { get; set; }
        public double yaw { get; set; }
        public DateTime time { get; set; }

        public taldalixImagePosition()
        {
        }

        // CAMERA_FEEDBACK from the FMU when it triggers the camera: degE7, height above home, yaw.
        public taldalixImagePosition(MAVLink.mavlink_camera_feedback_t feedback)
        {
            lat = feedback.lat / 1e7;
            lon = feedback.lng / 1e7;
            alt = feedback.alt_rel;
            yaw = feedback.yaw;
            time = DateTimeOffset.FromUnixTimeMilliseconds((long)(feedback.time_usec / 1000)).UtcDateTime;
        }

        public override string ToString()
        {
            return string.Format("Lat:{0:F7} Lon:{1:F7} Alt:{2:F1} Yaw:{3:F1} Time:{4:yyyyMMdd'T'HHmmss}", lat, lon, alt, yaw, time);
        }
    }
}
