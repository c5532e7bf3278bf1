using System;
using System.Diagnostics;
using System.Globalization;

namespace CMN
{
    /// <summary>
    /// Writes diagnostic lines to the trace listeners and to the error stream.
    /// </summary>
    public static class Logger
    {
        public static void Log(string text)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text;
            Trace.WriteLine(line);
            Console.Error.WriteLine(line);
        }
    }
}
