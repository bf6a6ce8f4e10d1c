using NLog;

namespace miriRel
{
    /// <summary>
    /// Static log calls for code without its own logger. NLog.config beside the binary decides
    /// where they go.
    /// </summary>
    public static class Logging
    {
        private static readonly Logger log = LogManager.GetLogger("miriRel");

        public static void WriteDebug(string message)
        {
            log.Debug(message);
        }

        public static void WriteInfo(string message)
        {
            log.Info(message);
        }

        public static void WriteWarn(string message)
        {
            log.Warn(message);
        }

        public static void WriteError(string message)
        {
            log.Error(message);
        }
    }
}
