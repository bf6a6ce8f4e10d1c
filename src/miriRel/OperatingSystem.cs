using System;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Small platform helpers. This class shadows System.OperatingSystem inside namespace miriRel,
    /// so it passes IsWindows and IsLinux through.
    /// </summary>
    public static class OperatingSystem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the action; anything it throws is logged and swallowed (used by the shutdown steps).
        /// </summary>
        public static void IgnoreErrors(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                log.Warn("Ignoring {0}. {1}", e.GetType(), e.Message);
            }
        }

        public static bool IsWindows()
        {
            return System.OperatingSystem.IsWindows();
        }

        public static bool IsLinux()
        {
            return System.OperatingSystem.IsLinux();
        }
    }
}
