using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Targets;

namespace miriRel.Tests
{
    /// <summary>
    /// Every line the program logs, for the tests that look for what it logged. The tests that read
    /// it share the "miriRel" collection, so they never run at the same time.
    /// </summary>
    internal static class TestLog
    {
        internal static readonly ConcurrentQueue<string> log_lines = new ConcurrentQueue<string>();

        [ModuleInitializer]
        internal static void Capture()
        {
            var config = LogManager.Configuration ?? new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(new MethodCallTarget("tests", (e, p) => log_lines.Enqueue(e.FormattedMessage)));
            LogManager.Configuration = config;
        }
    }
}
