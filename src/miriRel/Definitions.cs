/*
 * Turns an ArduPilot custom_mode number into a mode name. Mode_mapping_bynumber picks the table
 * from a MAV_TYPE byte, using the copter, rover and plane type lists of
 * TaldalixParams.ArcParameters, and the caller then looks the number up. Numbers missing from a
 * table, such as copter 8, 10 and 12, have no entry, so a lookup must handle a missing key. An
 * unlisted vehicle type gets an empty table, so every lookup misses.
 */
using System.Collections.Generic;

namespace miriRel
{
    ///
    /// Flight-mode names by custom_mode number, as ArduPilot numbers them for each vehicle kind.
    ///
    public static class Definitions
    {
        private static readonly Dictionary<uint, string> copter_modes = new Dictionary<uint, string> {
            {0, "STABILIZE"}, {1, "ACRO"}, {2, "ALT_HOLD"}, {3, "AUTO"}, {4, "GUIDED"}, {5, "LOITER"},
            {6, "RTL"}, {7, "CIRCLE"}, {9, "LAND"}, {11, "DRIFT"}, {13, "SPORT"}, {14, "FLIP"},
            {15, "AUTOTUNE"}, {16, "POSHOLD"}, {17, "BRAKE"}, {18, "THROW"}, {19, "AVOID_ADSB"},
            {20, "GUIDED_NOGPS"}, {21, "SMART_RTL"}, {22, "FLOWHOLD"}, {23, "FOLLOW"}, {24, "ZIGZAG"},
            {25, "SYSTEMID"}, {26, "AUTOROTATE"}, {27, "AUTO_RTL"}, {28, "TURTLE"}
        };

        private static readonly Dictionary<uint, string> rover_modes = new Dictionary<uint, string> {
            {0, "MANUAL"}, {1, "ACRO"}, {3, "STEERING"}, {4, "HOLD"}, {5, "LOITER"}, {6, "FOLLOW"},
            {7, "SIMPLE"}, {8, "DOCK"}, {9, "CIRCLE"}, {10, "AUTO"}, {11, "RTL"}, {12, "SMART_RTL"},
            {15, "GUIDED"}, {16, "INITIALISING"}
        };

        private static readonly Dictionary<uint, string> plane_modes = new Dictionary<uint, string> {
            {0, "MANUAL"}, {1, "CIRCLE"}, {2, "STABILIZE"}, {3, "TRAINING"}, {4, "ACRO"}, {5, "FLY_BY_WIRE_A"},
            {6, "FLY_BY_WIRE_B"}, {7, "CRUISE"}, {8, "AUTOTUNE"}, {10, "AUTO"}, {11, "RTL"}, {12, "LOITER"},
            {13, "TAKEOFF"}, {14, "AVOID_ADSB"}, {15, "GUIDED"}, {16, "INITIALISING"}, {17, "QSTABILIZE"},
            {18, "QHOVER"}, {19, "QLOITER"}, {20, "QLAND"}, {21, "QRTL"}, {22, "QAUTOTUNE"}, {23, "QACRO"},
            {24, "THERMAL"}, {25, "LOITER_ALT_QLAND"}
        };

        /// The mode table of the vehicle kind the MAV_TYPE belongs to; empty for a kind we do not fly.
        public static Dictionary<uint, string> Mode_mapping_bynumber(byte vehicleType)
        {
            // The lists are checked copter, then rover, then plane, and the first match wins. The
            // static tables themselves are returned and shared by all callers, so changing one
            // changes it everywhere; the empty fallback is new on each call.
            if (TaldalixParams.ArcParameters.copters.Contains(vehicleType))
                return copter_modes;
            if (TaldalixParams.ArcParameters.rovers.Contains(vehicleType))
                return rover_modes;
            if (TaldalixParams.ArcParameters.planes.Contains(vehicleType))
                return plane_modes;
            return new Dictionary<uint, string>();
        }
    }
}
