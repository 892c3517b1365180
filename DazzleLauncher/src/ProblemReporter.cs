using System;
using Dazzle.DB;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Reports one outcome per launch: while an attempt runs, CallComplete is suppressed, so only
    /// Launch's own call at the end traces whether an error was noted.
    /// </summary>
    static class ProblemReporter
    {
        [ThreadStatic] private static bool suppressed;
        [ThreadStatic] private static bool errorNoted;

        internal static void SuppressCallComplete()
        {
            suppressed = true;
        }

        internal static void EnableCallComplete()
        {
            suppressed = false;
        }

        internal static void NoteError()
        {
            errorNoted = true;
        }

        /// <summary>
        /// Traces the outcome and starts afresh, unless suppressed.
        /// </summary>
        internal static void CallComplete()
        {
            if (suppressed)
            {
                return;
            }
            Tracer.Launch.Trace("Launch complete: {0}", errorNoted ? "failed" : "succeeded");
            errorNoted = false;
        }
    }
}
