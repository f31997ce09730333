/*
 * Builds the NLog setup: a file target at the path from IFileNames and a debugger target, each
 * with a rule covering Error through Fatal. Either target's rule can later be widened by looking
 * it up by target name. InitializeLoggingSettings has to run first, because EnableDownToLevel only
 * edits rules that are already in LogManager.Configuration.
 */
using System;
using System.IO;

using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;

namespace driver_config_common
{
    public class LogLevelConfigurator
    {
        private IFileNames fn;
        /// <summary>
        /// Given to the targets when they are created and matched against later, so both uses must
        /// stay equal.
        /// </summary>
        private readonly string fileLoggerName = "logfile";
        private readonly string consoleLoggerName = "logConsole";

        public LogLevelConfigurator(IFileNames filenames)
        {
            fn = filenames;
        }

        public enum LogType
        {
            File,
            Console
        }

        public void EnableDownToLevel(LogType logType, LogLevel logLevel)
        {
            string loggerName;

            if (logType == LogType.File)
            {
                loggerName = this.fileLoggerName;
            }
            else
            {
                loggerName = this.consoleLoggerName;
            }

            // Each rule that writes to the chosen target gets the range logLevel..Fatal, e.g.
            // Debug enables Debug, Info, Warn, Error and Fatal; rules for the other target keep
            // their range.
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                foreach (var ruleTarget in rule.Targets)
                {
                    if (ruleTarget.Name == loggerName)
                    {
                        rule.SetLoggingLevels(logLevel, LogLevel.Fatal);
                    }
                }
            }

            LogManager.ReconfigExistingLoggers();
        }

        public void InitializeLoggingSettings()
        {
            LogManager.ThrowExceptions = true;

            Directory.CreateDirectory(this.fn.logging_path);

            LoggingConfiguration config = new LoggingConfiguration();

            // Targets where to log to: File and Debugger
            var logfile = new FileTarget(this.fileLoggerName) { FileName = this.fn.logging_file };
            var logconsole = new DebuggerTarget(this.consoleLoggerName);

            // Add targets to configuration
            config.AddTarget(logfile);
            config.AddTarget(logconsole);

            config.AddRule(LogLevel.Error, LogLevel.Fatal, logconsole);
            config.AddRule(LogLevel.Error, LogLevel.Fatal, logfile);

            LogManager.Configuration = config;
            LogManager.ReconfigExistingLoggers();
        }
    }
}
