using System;
using System.Collections.Generic;

namespace Ac.Logging
{
    /// <summary>
    /// Log kept in memory for the session.
    /// </summary>
    public static class CommonMemLog
    {
        private static readonly List<string> _lines = new List<string>();

        public static void WriteLine(string message)
        {
            lock (_lines)
                _lines.Add($"{DateTime.Now:HH:mm:ss.fff} {message}");
        }
    }
}
