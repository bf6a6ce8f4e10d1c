using System;
using System.IO.Ports;

namespace SatelliteManager
{
    /// <summary>
    /// Turns the serial settings' names (SatelliteParity, SatelliteStopBits) into port values.
    /// </summary>
    public static class BuildHelpers
    {
        /// <summary>
        /// Parity by name or first letter: N(one), O(dd), E(ven), M(ark), S(pace).
        /// </summary>
        public static Parity SetParityHelper(string parity)
        {
            switch (char.ToUpperInvariant(parity.Trim()[0]))
            {
                case 'N': return Parity.None;
                case 'O': return Parity.Odd;
                case 'E': return Parity.Even;
                case 'M': return Parity.Mark;
                case 'S': return Parity.Space;
                default: throw new ArgumentException("Unknown parity " + parity);
            }
        }

        /// <summary>
        /// Stop bits by name: None, One, Two or OnePointFive.
        /// </summary>
        public static StopBits SetStopBitsHelper(string stopBits)
        {
            if (Enum.TryParse(stopBits.Trim(), true, out StopBits value) && Enum.IsDefined(value))
                return value;
            throw new ArgumentException("Unknown stop bits " + stopBits);
        }
    }
}
