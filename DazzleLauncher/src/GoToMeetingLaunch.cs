using Dazzle.DB;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Starts GoToMeeting (Config.GoToMeeting) with the launch's command line.
    /// </summary>
    static class GoToMeetingLaunch
    {
        internal static LaunchResult Launch(string appCommandLine)
        {
            using (Tracer.Launch.Block("GoToMeetingLaunch {0}", appCommandLine))
            {
                return ProgramStarter.Start(Config.GoToMeeting, appCommandLine ?? "");
            }
        }
    }
}
