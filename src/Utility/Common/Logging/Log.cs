/*
 * Sends every log line through Write to the console, gated by one shared TraceSwitch. TraceIn and
 * TraceOut are meant as a pair: the caller keeps what TraceIn returns and hands it to TraceOut.
 * Since TraceIn returns null when not verbose, TraceOut must tolerate null.
 */
using System;
using System.Diagnostics;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Writes log lines with level and category to the console. Debug, trace and timing lines are
    /// written only when the program's configuration sets the "TrackItLogging" switch to Verbose.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// When the configuration gives no value, the level is Info, so Verbose-only output stays
        /// off unless it is configured.
        /// </summary>
        private static readonly TraceSwitch LoggingSwitch = new TraceSwitch("TrackItLogging", "TrackIt logging level", "Info");

        private static bool IsVerbose
        {
            get { return LoggingSwitch.TraceVerbose; }
        }

        public static void InfoForce(string category, string message)
        {
            Write("INFO", category, message);
        }

        public static void Warn(string category, string message)
        {
            Write("WARN", category, message);
        }

        public static void Error(string category, string message)
        {
            Write("ERROR", category, message);
        }

        public static void Debug(string message)
        {
            // Passes a null category, which Write prints as empty brackets "[]".
            Debug(null, message);
        }

        public static void Debug(string category, string message)
        {
            if (IsVerbose)
            {
                Write("DEBUG", category, message);
            }
        }

        /// <summary>
        /// Returns null when not verbose, which TraceOut then skips.
        /// </summary>
        public static Stopwatch TraceIn(string category)
        {
            if (!IsVerbose)
            {
                return null;
            }
            Write("TRACE", category, "Enter");
            return new Stopwatch();
        }

        public static void TraceOut(string category, Stopwatch stopwatch)
        {
            if (stopwatch != null && IsVerbose)
            {
                Write("TRACE", category, "Exit after " + stopwatch.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// Ignores the category: every category is enabled exactly when the switch is at Verbose.
        /// </summary>
        public static bool IsTimingLoggingEnabledForCategory(string category)
        {
            return IsVerbose;
        }

        public static void Timing(LoggingMarker marker, string category, Stopwatch stopwatch, string message)
        {
            // Unlike TraceOut, this does not check stopwatch for null, so when verbose the caller
            // must pass a real one.
            if (IsVerbose)
            {
                // The marker prints through LoggingMarker.ToString, so a marker named Load gives a
                // line like "[Load] 12 ms done".
                Write("TIMING", category, String.Format("[{0}] {1} ms {2}", marker, stopwatch.ElapsedMilliseconds, message));
            }
        }

        private static void Write(string level, string category, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, category, message);
        }
    }
}
