/*
 * Checks that the file log hides trace messages after the default logging setup, and shows them
 * once the file target is lowered to trace level, by reading the log file back after a flush.
 */
using driver_config_common;
using NLog;
using System.IO;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        [Fact]
        public void DebugFlagTurnsOnTraceLoggingToTheLogFile()
        {
            using (var env = new TestEnvironment())
            {
                var configurator = new LogLevelConfigurator(env.FileNames);
                var logger = LogManager.GetLogger("test");
                try
                {
                    configurator.InitializeLoggingSettings();
                    logger.Trace("hidden trace");
                    logger.Error("shown error");
                    configurator.EnableDownToLevel(LogLevelConfigurator.LogType.File, LogLevel.Trace);
                    logger.Trace("shown trace");
                    // Flushing first makes the buffered messages reach the file before it is read.
                    LogManager.Flush();

                    string log = File.ReadAllText(env.FileNames.logging_file);
                    Assert.Contains("shown error", log);
                    Assert.Contains("shown trace", log);
                    Assert.DoesNotContain("hidden trace", log);
                }
                finally
                {
                    // Resets the global logging state so later tests start without this test's
                    // configuration.
                    LogManager.Configuration = null;
                    LogManager.ThrowExceptions = false;
                }
            }
        }
    }
}
