/*
 * Static logging and timing helpers that share one stopwatch. StartStopwatch creates it once and
 * restarts it on each call, so a second start discards the running measurement. EndStopWatch stops
 * it and passes the elapsed time to WriteLine.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace quaveTix.UI.Helper
{
    public static class Logger
    {
        private static Stopwatch _stopWatch;

        /// <summary>
        /// The caller attributes let the compiler fill in the calling file, member and line, so
        /// callers pass only the text.
        /// </summary>
        public static void WriteLine(string text,
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0)
        {
        }

        public static void StartStopwatch()
        {
            if (_stopWatch == null)
            {
                _stopWatch = new Stopwatch();
            }

            _stopWatch.Reset();
            _stopWatch.Start();
        }

        public static void EndStopWatch(Type type = null)
        {
            if (_stopWatch == null)
            {
                return;
            }

            _stopWatch.Stop();
            var ts = _stopWatch.Elapsed;
            // For 62.345 seconds this gives "01:02.345".
            var elapsedTime = String.Format("{0:mm\\:ss\\.fff} (minutes:seconds.ms)", ts);

            WriteLine(type != null ? $"Writing of {type} done. Time elapsed: {elapsedTime}" : $"Time elapsed: {elapsedTime} ");
        }
    }
}
