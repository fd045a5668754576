// Stand-in for the host's panel framework: the command log, error reporting and debug output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Keysight.ModularInstruments.Common.Sfp
{
    /// <summary>
    /// Keeps the driver calls a panel makes, newest last, up to MaxSize of them.
    /// </summary>
    public class CommandHistory
    {
        private readonly List<string> mEntries = new List<string>();

        public int MaxSize { get; set; } = 100;

        /// <summary>
        /// A method call, logged as Name(arg1, arg2, ...).
        /// </summary>
        public void AddComCall(string name, params object[] args)
        {
            Add(name + "(" + string.Join(", ", args.Select(Text)) + ")");
        }

        /// <summary>
        /// A property set, logged as Name = value.
        /// </summary>
        public void AddComSetProperty(string name, object value)
        {
            Add(name + " = " + Text(value));
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void Add(string entry)
        {
            lock (mEntries)
            {
                mEntries.Add(entry);
                while (mEntries.Count > Math.Max(1, MaxSize))
                {
                    mEntries.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Logs errors through System.Diagnostics.Trace.
    /// </summary>
    public static class ErrorReporter
    {
        public static void ReportError(Exception e)
        {
            System.Diagnostics.Trace.TraceError(e.ToString());
        }

        public static void ReportError(string message, Exception e)
        {
            System.Diagnostics.Trace.TraceError(message + Environment.NewLine + e);
        }
    }

    public static class Debug
    {
        public static void Print(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
