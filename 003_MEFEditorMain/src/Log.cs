/*
 * Static logging hub that filters entries by a minimum level and hands them to OnLog subscribers.
 * Message, Warning and Error format their text with string.Format and wrap it in a LogEntry with
 * no description or position, while Entry forwards a prebuilt entry. Nothing is delivered when no
 * handler is attached.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main
{ 
    public static class Log
    {
        /// <summary>
        /// Defaults to Information; comparisons rely on the numeric order of LogLevels.
        /// </summary>
        static LogLevels _minLevel = LogLevels.Information;

        public static event LogEvent OnLog;

        public static void SetOutputLevel(LogLevels minLevel)
        {
            _minLevel = minLevel;
        }

        public static void Message(string formatedMessage, params object[] args)
        { Write(LogLevels.Information, formatedMessage, args); }

        public static void Write(LogLevels level, string formatedMessage, params object[] args)
        {
            // Filtering before string.Format means dropped messages are never formatted.
            if (level < _minLevel)
                return;

            // Copying the event to a local keeps the null check and the call on the same handler
            // list even if a subscriber detaches in between.
            var handler = OnLog;
            if (handler == null)
                return;

            // string.Format throws FormatException if a placeholder index has no matching
            // argument.
            handler(new LogEntry(level, string.Format(formatedMessage, args), null, null));
        }

        public static void Warning(string formatedMessage, params object[] args)
        { Write(LogLevels.Warning, formatedMessage, args); }

        public static void Error(string formatedMessage, params object[] args)
        { Write(LogLevels.Error, formatedMessage, args); }

        public static void Entry(ILogEntry entry)
        {
            if (OnLog == null)
                return;

            if (entry.Level < _minLevel)
                return;

            OnLog(entry);
        }
    }

    public class LogEntry : ILogEntry
    {
        public LogLevels Level { get; private set; }

        public string Message { get; private set; }

        public string Description { get; private set; }

        public IPosition Position { get; private set; }

        public LogEntry(LogLevels level, string message, string description, IPosition position)
        {
            Level = level;
            Message = message;
            Description = description;
            Position = position;
        }
    }
}
