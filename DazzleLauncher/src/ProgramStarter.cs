using System;
using System.Diagnostics;
using System.IO;
using Dazzle.DB;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    /// <summary>
    /// What the launch methods share: starting a program named by a Config value, and turning a
    /// store's CommsError into a LaunchResult.
    /// </summary>
    static class ProgramStarter
    {
        /// <summary>
        /// MissingSoftware when the program isn't there; Error when it can't be started.
        /// </summary>
        internal static LaunchResult Start(string program, string arguments)
        {
            if (!File.Exists(program))
            {
                Tracer.Launch.Trace("{0} is not installed", program);
                return LaunchResult.MissingSoftware;
            }
            try
            {
                Tracer.Launch.Trace("Start {0} {1}", program, arguments);
                Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
                return LaunchResult.Success;
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "Could not start {0}", program);
                return LaunchResult.Error;
            }
        }

        /// <summary>
        /// Saves content into a new temporary file with the extension and starts the program with
        /// that file, then the app's command line.
        /// </summary>
        internal static LaunchResult StartWithFile(string program, string extension, string content, string appCommandLine)
        {
            string path = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), extension);
            File.WriteAllText(path, content);
            return Start(program, Quote(path) + Arguments(appCommandLine));
        }

        /// <summary>
        /// The app's command line after a space, or nothing when there is none.
        /// </summary>
        internal static string Arguments(string appCommandLine)
        {
            return string.IsNullOrEmpty(appCommandLine) ? "" : " " + appCommandLine;
        }

        /// <summary>
        /// Quotes an argument for a command line.
        /// </summary>
        internal static string Quote(string argument)
        {
            return Utils.ToArgList(new[] { argument }, 0);
        }

        internal static LaunchResult FromCommsError(CommsError e)
        {
            Tracer.Launch.Error(e, "Store error");
            if (e.WasCancelled)
            {
                return LaunchResult.Cancelled;
            }
            if (e.UpdateCredentialsAndRetry)
            {
                return LaunchResult.NoCredentials;
            }
            if (e.WasCertificateError)
            {
                return LaunchResult.CertificateError;
            }
            if (e.IsSessionLimitExceeded)
            {
                return LaunchResult.SessionLimitExceeded;
            }
            if (e.WasAppRemoved)
            {
                return LaunchResult.AppRemoved;
            }
            return LaunchResult.CouldNotContactStore;
        }
    }
}
