// Stand-in for the BepInEx mod loader's logging (log sources, listeners, console output).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16,
    }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }

        public override string ToString()
        {
            return "[" + Level + ":" + (Source != null ? Source.SourceName : "") + "] " + Data;
        }
    }

    // A named source a plug-in writes to; every line reaches all of Logger.Listeners.
    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            Logger.Dispatch(this, new LogEventArgs(data, level, this));
        }

        public void LogError(object data) { Log(LogLevel.Error, data); }
        public void LogWarning(object data) { Log(LogLevel.Warning, data); }
        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }

    // Prints each line as "[Level:Source] data".
    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            Console.Out.WriteLine(eventArgs.ToString());
        }
    }

    public static class Logger
    {
        private static readonly List<ILogListener> listeners = new List<ILogListener> { new ConsoleLogListener() };

        public static ICollection<ILogListener> Listeners { get { return listeners; } }

        internal static void Dispatch(object sender, LogEventArgs args)
        {
            // A copy, so a listener may add or remove listeners while a line is handed out.
            foreach (var listener in listeners.ToArray())
                listener.LogEvent(sender, args);
        }
    }
}
