// Host stand-in: assertions and the host's log, appended to App_Data/logs/log.txt under the app root.
using System;
using System.IO;

namespace Sitecore.Diagnostics
{
    public static class Assert
    {
        public static void IsNotNull(object value, string message)
        {
            if (value == null)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void IsNotNullOrEmpty(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }

    public static class Log
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// The owner argument is ignored in every overload here; in Sitecore the owner picks the
        /// logger the message goes to.
        /// </summary>
        public static void Info(string message, object owner) => Write("INFO", message, null);

        public static void Warn(string message, object owner) => Write("WARN", message, null);

        public static void Error(string message, object owner) => Write("ERROR", message, null);

        public static void Error(string message, Exception exception, object owner) => Write("ERROR", message, exception);

        public static void Error(string message, Exception exception, Type owner) => Write("ERROR", message, exception);

        /// <summary>
        /// Sitecore logs through its log4net appenders; this stub appends each line straight to one
        /// fixed file.
        /// </summary>
        private static void Write(string level, string message, Exception exception)
        {
            var folder = Path.Combine(Host.AppRoot ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data", "logs");
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{(exception == null ? string.Empty : Environment.NewLine + exception)}{Environment.NewLine}";
            lock (FileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "log.txt"), line);
            }
        }
    }

    /// <summary>
    /// Marks a parameter that must not be null; only a note to the reader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    public class DefaultLog : Abstractions.BaseLog
    {
        public override void Info(string message, object owner) => Log.Info(message, owner);

        public override void Warn(string message, object owner) => Log.Warn(message, owner);

        public override void Error(string message, object owner) => Log.Error(message, owner);

        public override void Error(string message, Exception exception, object owner) => Log.Error(message, exception, owner);

        public override void Error(string message, Exception exception, Type owner) => Log.Error(message, exception, owner);
    }
}

namespace Sitecore.Abstractions
{
    public abstract class BaseLog
    {
        public abstract void Info(string message, object owner);

        public abstract void Warn(string message, object owner);

        public abstract void Error(string message, object owner);

        public abstract void Error(string message, Exception exception, object owner);

        public abstract void Error(string message, Exception exception, Type owner);
    }
}

namespace Sitecore.Exceptions
{
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
