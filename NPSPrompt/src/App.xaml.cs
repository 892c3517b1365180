/*
 * Holds a named mutex for the life of the process, so any later launch finds it already created
 * and shuts down during startup.
 */
using System.Threading;
using System.Windows;

namespace NPSPrompt
{
    public partial class App : Application
    {
        private static Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            _mutex = new Mutex(true, "MyAppName", out createdNew);
            if (!createdNew)
            {
                Application.Current.Shutdown();
            }
            base.OnStartup(e);
        }
    }
}
