using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static IxneMex.Mavlink.MAVLink;

namespace miriRel
{
    public static class TaldalixParams
    {
        public static class ArcParameters
        {
            /// MAV_TYPEs ArduPilot flies as Copter, as Rover and as Plane (the VTOL types are QuadPlanes).
            public static List<uint> copters = new List<uint> { (uint)MAV_TYPE.QUADROTOR, (uint)MAV_TYPE.COAXIAL, (uint)MAV_TYPE.HELICOPTER,
                (uint)MAV_TYPE.HEXAROTOR, (uint)MAV_TYPE.OCTOROTOR, (uint)MAV_TYPE.TRICOPTER, (uint)MAV_TYPE.DODECAROTOR, (uint)MAV_TYPE.DECAROTOR };
            public static List<uint> rovers = new List<uint> { (uint)MAV_TYPE.GROUND_ROVER, (uint)MAV_TYPE.SURFACE_BOAT };
            public static List<uint> planes = new List<uint> { (uint)MAV_TYPE.FIXED_WING, (uint)MAV_TYPE.VTOL_TAILSITTER_DUOROTOR,
                (uint)MAV_TYPE.VTOL_TAILSITTER_QUADROTOR, (uint)MAV_TYPE.VTOL_TILTROTOR, (uint)MAV_TYPE.VTOL_FIXEDROTOR,
                (uint)MAV_TYPE.VTOL_TAILSITTER, (uint)MAV_TYPE.VTOL_TILTWING, (uint)MAV_TYPE.VTOL_RESERVED5 };

            /// MD5 (16 bytes) of the parameters as "name=value" lines in ordinal name order, so equal
            /// values give an equal hash whatever order they were added in.
            public static byte[] hashParameter(Dictionary<string, object> parameters)
            {
                StringBuilder text = new StringBuilder();
                foreach (var p in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
                    text.Append(p.Key).Append('=').Append(Convert.ToString(p.Value, CultureInfo.InvariantCulture)).Append('\n');
                return MD5.HashData(Encoding.UTF8.GetBytes(text.ToString()));
            }
        }
    }
}
