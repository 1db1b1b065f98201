using System;
using System.Diagnostics;

namespace Valdanix.DrareVan.Services.Logger
{
    /// <summary>
    /// The Dock's log: each line goes with its time and type to the Dock's log file (<see cref="LogFileWriter"/>).
    /// </summary>
    public static class LoggerInternal
    {
        #region Types

        public enum MessageTypes
        {
            Error = 1,
            Information = 4
        }

        #endregion

        #region Fields

        [ThreadStatic]
        private static bool _writing;

        #endregion

        #region Public methods

        public static void WriteLine(string message)
        {
            WriteLine(message, null, MessageTypes.Information);
        }

        public static void WriteLine(string message, Exception ex)
        {
            WriteLine(message, ex, ex == null ? MessageTypes.Information : MessageTypes.Error);
        }

        public static void WriteLine(string message, Exception ex, EventLogEntryType type)
        {
            WriteLine(message, ex, (MessageTypes)type);
        }

        public static void WriteLine(string message, Exception ex, int type)
        {
            WriteLine(message, ex, (MessageTypes)type);
        }

        public static void WriteLine(string message, Exception ex, MessageTypes type)
        {
            if (_writing)
                return;

            try
            {
                _writing = true;
                var text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}";
                if (ex != null)
                    text += Environment.NewLine + ex;

                Trace.WriteLine(text);
                LogFileWriter.Log(text);
            }
            finally
            {
                _writing = false;
            }
        }

        #endregion
    }
}
