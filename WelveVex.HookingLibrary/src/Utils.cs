using System;
using System.Diagnostics;
using System.Globalization;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// Tracing for the whole product. GlobalTrace writes to System.Diagnostics.Trace, LocalTrace to
    /// the library's own trace source and ConsoleTrace to ConsoleTraceSource; warnings and errors
    /// always go to ErrorTraceSource as well.
    /// </summary>
    public static class Utils
    {
        public static bool GlobalTrace = false;
        public static bool LocalTrace = false;
        public static bool ConsoleTrace = false;

        public static readonly TraceSource LocalTraceSource = new TraceSource("WelveVex.HookingLibrary", SourceLevels.All);
        public static readonly TraceSource ErrorTraceSource = new TraceSource("WelveVex.Errors", SourceLevels.Warning);
        public static readonly TraceSource ConsoleTraceSource = new TraceSource("WelveVex.Console", SourceLevels.All);

        private static int indentLevel = 0;
        private static readonly object SyncRoot = new object();

        private static string Format(string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            return new string(' ', indentLevel * 2) + message;
        }

        /// <summary>
        /// Speaks to the user: written to the console trace source whatever ConsoleTrace says.
        /// </summary>
        public static void Talk(string format, params object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            lock (SyncRoot)
            {
                ConsoleTraceSource.TraceEvent(TraceEventType.Information, 0, message);
                ConsoleTraceSource.Flush();
            }
        }

        public static void TraceEvent(TraceEventType type, int id, string format, params object[] args)
        {
            lock (SyncRoot)
            {
                string message = Format(format, args);
                if (GlobalTrace)
                {
                    Trace.WriteLine(message, type.ToString());
                }
                if (LocalTrace)
                {
                    LocalTraceSource.TraceEvent(type, id, message);
                }
                if (ConsoleTrace)
                {
                    ConsoleTraceSource.TraceEvent(type, id, message);
                }
                if (type <= TraceEventType.Warning)
                {
                    ErrorTraceSource.TraceEvent(type, id, message);
                }
            }
        }

        public static void TraceStart(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Start, 0, format, args);
            lock (SyncRoot) indentLevel++;
        }

        public static void TraceStop(string format, params object[] args)
        {
            TraceUnindent();
            TraceEvent(TraceEventType.Stop, 0, format, args);
        }

        public static void TraceUnindent()
        {
            lock (SyncRoot)
            {
                if (indentLevel > 0)
                    indentLevel--;
            }
        }

        public static void TraceDebug(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Verbose, 0, format, args);
        }

        public static void TraceInformation(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Information, 0, format, args);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        public static void TraceError(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Error, 0, format, args);
        }
    }

    /// <summary>
    /// Writes trace messages to the console, without the source name and event header.
    /// </summary>
    public class WelveVexConsoleTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            Console.Write(message);
        }

        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            WriteLine(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            WriteLine(args == null ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
