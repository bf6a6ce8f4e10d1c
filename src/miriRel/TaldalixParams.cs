using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace miriRel
{
    public static class TaldalixParams
    {
        public static class ArcParameters
        {
            /// MAV_TYPE numbers ArduPilot flies as Copter: quadrotor, coaxial, helicopter, hexarotor,
            /// octorotor, tricopter, dodecarotor, decarotor.
            public static List<uint> copters = new List<uint> { 2, 3, 4, 13, 14, 15, 29, 35 };
            /// Rover: ground rover and surface boat.
            public static List<uint> rovers = new List<uint> { 10, 11 };
            /// Plane: fixed wing and the VTOL types (19..25) of a QuadPlane.
            public static List<uint> planes = new List<uint> { 1, 19, 20, 21, 22, 23, 24, 25 };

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
