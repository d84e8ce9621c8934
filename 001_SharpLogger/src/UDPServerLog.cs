/*
 * Forwards log calls to one log4net logger, checking that each level is enabled before writing.
 * The assembly attribute has log4net read its XML configuration and watch the file for changes.
 * The static constructor then reactivates the first rolling file appender on the root logger.
 * Overloads that take a format string run string.Format themselves and escape braces, because the
 * log4net ...Format methods format their first argument a second time.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;
using log4net.Appender;
using log4net.Repository.Hierarchy;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace SharpLogger
{
    /// <summary>
    /// Represents log functions that write through the configured log4net logger.
    /// </summary>
    public static class UDPServerLog
    {
        /// <summary>
        /// This holds the same value as Log.LogPassword.
        /// </summary>
        public const String LogPassword = "LOG_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// The logger is named after UDPServerLog itself, and this field initializer runs before
        /// the static constructor body.
        /// </summary>
        private static readonly log4net.ILog DebugLog = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static UDPServerLog()
        {
            // The cast requires the default Hierarchy repository. Any other type throws here, and
            // every later use of the class then fails with a TypeInitializationException.
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            foreach (IAppender appender in hierarchy.Root.Appenders)
            {
                if (appender is RollingFileAppender)
                {
                    FileAppender fileAppender = (FileAppender)appender;
                    // ActivateOptions makes the appender apply its current settings and reopen its
                    // file. Only the first rolling file appender is handled, and appenders on
                    // non-root loggers are left alone.
                    fileAppender.ActivateOptions();
                    break;
                }
            }
        }

        public static void ShutdownLog()
        {
            // This shuts down the whole log4net system and closes all appenders, not just this
            // class's logger.
            log4net.LogManager.Shutdown();
        }
        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Debug(Object message)
        {
            // A string argument binds to the format overload below, because string converts better
            // to String than to Object, so this overload receives other objects.
            if (DebugLog.IsDebugEnabled)
            {
                DebugLog.Debug(message);
            }
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// 
        public static void Debug(String format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                // Formatting happens before the level check, so it runs even when debug is
                // disabled. Unbalanced braces with arguments throw FormatException.
                content = string.Format(format, args);
            }

            // For example, content a{b} becomes a{{b}}, which DebugFormat turns back into a{b}
            // when it formats with no arguments.
            content = content.Replace("{", "{{").Replace("}", "}}"); // To prevent the bad strings
            if (DebugLog.IsDebugEnabled)
            {
                DebugLog.DebugFormat(content);
            }
        }

        /// <summary>
        /// Logs a message and exception at debug level.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="exception">The exception.</param>
        public static void Debug(Object message, Exception exception)
        {
            if (DebugLog.IsDebugEnabled)
            {
                // The exception object is passed as is, so the configured layout decides how it is
                // rendered.
                DebugLog.Debug(message, exception);
            }
        }


        /// <summary>
        /// Logs a error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Error(Object message)
        {
            if (DebugLog.IsErrorEnabled)
            {
                DebugLog.Error(message);
            }
        }

        /// <summary>
        /// Logs a error message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// 
        public static void Error(String format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            // ErrorFormat formats its argument again, so without this doubling any brace in the
            // already formatted text could throw or be misread.
            content = content.Replace("{", "{{").Replace("}", "}}"); // To prevent the bad strings
            if (DebugLog.IsErrorEnabled)
            {
                DebugLog.ErrorFormat(content);
            }
        }

        /// <summary>
        /// Logs a message and exception at error level.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="exception">The exception.</param>
        public static void Error(Object message, Exception exception)
        {
            if (DebugLog.IsErrorEnabled)
            {
                DebugLog.Error(message, exception);
            }
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Fatal(Object message)
        {
            if (DebugLog.IsFatalEnabled)
            {
                DebugLog.Fatal(message);
            }
        }

        /// <summary>
        /// Logs a Fatal message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// 
        public static void Fatal(String format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            content = content.Replace("{", "{{").Replace("}", "}}"); // To prevent the bad strings
            if (DebugLog.IsFatalEnabled)
            {
                DebugLog.FatalFormat(content);
            }
        }

        /// <summary>
        /// Logs a fatal message and exception.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="exception">The exception.</param>
        public static void Fatal(Object message, Exception exception)
        {
            if (DebugLog.IsFatalEnabled)
            {
                DebugLog.Fatal(message, exception);
            }
        }

        /// <summary>
        /// Logs a info message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Info(Object message)
        {
            if (DebugLog.IsInfoEnabled)
            {
                DebugLog.Info(message);
            }
        }

        /// <summary>
        /// Logs a info message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// 
        public static void Info(String format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            content = content.Replace("{", "{{").Replace("}", "}}"); // To prevent the bad strings
            if (DebugLog.IsInfoEnabled)
            {
                DebugLog.InfoFormat(content);
            }
        }

        /// <summary>
        /// Logs a message and exception at info level.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="exception">The exception.</param>
        public static void Info(Object message, Exception exception)
        {
            if (DebugLog.IsInfoEnabled)
            {
                DebugLog.Info(message, exception);
            }
        }

        public static string LogDataFolder()
        {
            // Builds a backslash-separated path under the user's local application data folder.
            // The folder is neither created nor checked here.
            return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Example Vendor\EDLT\Log";
        }

        public static void LogException(Exception e)
        {
            // Checking here, as well as inside Fatal, skips building the message text when the
            // fatal level is off. A null exception gives only the label.
            if (DebugLog.IsFatalEnabled)
            {
                // The concatenated string binds to the Fatal(String, params object[]) overload, so
                // braces in the exception text are escaped before log4net sees them.
                Fatal("Handled Exception: " + e);
            }
        }


        /// <summary>
        /// Logs a warn message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Warn(Object message)
        {
            if (DebugLog.IsWarnEnabled)
            {
                DebugLog.Warn(message);
            }
        }

        /// <summary>
        /// Logs a warn message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// 
        public static void Warn(String format, params object[] args)
        {
            string content = format;
            if (args.Length > 0)
            {
                content = string.Format(format, args);
            }

            // As in the other format overloads, an empty args array leaves the format unformatted,
            // so a message like {0} is logged literally.
            content = content.Replace("{", "{{").Replace("}", "}}"); // To prevent the bad strings
            if (DebugLog.IsWarnEnabled)
            {
                DebugLog.WarnFormat(content);
            }
        }

        /// <summary>
        /// Logs a message and exception at warn level.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="exception">The exception.</param>
        public static void Warn(Object message, Exception exception)
        {
            if (DebugLog.IsWarnEnabled)
            {
                // The exception goes to log4net together with the message, rather than being
                // concatenated into the text as LogException does.
                DebugLog.Warn(message, exception);
            }
        }
    }
}
