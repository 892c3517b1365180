/*
 * Shows a rating prompt that the usual window controls cannot close, and sends the user one of two
 * ways by score. A score above 3 leads to a store page. A lower one opens a prefilled feedback
 * mail with device details read from the environment, WMI and the registry. Each exit, through
 * OnClick or Close, calls Application.Shutdown and then stores a rating and a reset session
 * counter under HKEY_CURRENT_USER\NPS. OnClick depends on the RatingChanged handler, since that is
 * the only place ratingValue is written.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MasaSam.Controls;
using Microsoft.Win32;

namespace NPSPrompt
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Scratch slot for the latest Registry.GetValue result, overwritten in turn by OnClick,
        /// NPSRating and GetSystemInformation.
        /// </summary>
        public object ReturnValue;
        /// <summary>
        /// Last score seen by rtFive_RatingChanged, which OnClick passes to NPSRating; it stays 0
        /// until that event fires.
        /// </summary>
        public int ratingValue;
        /// <summary>
        /// Device details filled by GetSystemInformation; most of them are written into the
        /// feedback mail body in OnClick.
        /// </summary>
        private string OsVersion;
        private string SystemDirectory;
        private string ProcessorCount;
        private string Version;
        private string Machinename;
        private bool Is64BitOperatingSystem;
        private string ReceiverVersion;
        private string OSName;
        private string BuildNumber;
        private string ServicePackMajorVersion;
        private string ServicePackMinorVersion;
        private string FreePhysicalMemory;
        private string OSType;
        private string SizeStoredInPagingFiles;
        /// <summary>
        /// Win32 index of the window style for GetWindowLong and SetWindowLong, and the style bit
        /// for the title-bar system menu, which also carries the close button.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Blocks the calling thread for ten seconds after the XAML loads, so the prompt appears
        /// only after that delay; the Closing hook and resource texts are set after the wait.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Thread.Sleep(10000);
            this.Closing += MainWindow_Closing;
            this.title.Text = NPSPrompt.NPSResources.Resource.NPSMainWindowTitle;
            this.UpperThanks.Text = NPSPrompt.NPSResources.Resource.NoThanks;
        }

        /// <summary>
        /// The native handle exists by Loaded, so the style can be changed here; clearing
        /// WS_SYSMENU removes the system menu and its close button, so only the in-window links can
        /// end the prompt.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Cancels every close request, so Alt+F4 and similar requests do not dismiss the prompt;
        /// the exits go through Application.Shutdown in OnClick and Close.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Both branches set the window height to 300, hide the upper link and show the message and
        /// button; only the texts differ. A score above 3 gets the thanks text and a rate button,
        /// and a score of 3 or below gets the experience text and a feedback button.
        /// </summary>
        private void rtFive_RatingChanged(object sender, RatingChangedEventArgs e)
        {
            if (rtFive.Value > 3)
            {
                System.Windows.Application.Current.MainWindow.Height = 300;
                UpperThanks.Visibility = Visibility.Hidden;
                TextBlock1.Visibility = Visibility.Visible;
                TextBlock1.Text = NPSPrompt.NPSResources.Resource.Thanks;
                RatingButton.Visibility = Visibility.Visible;
                RatingButton.Content = NPSPrompt.NPSResources.Resource.Rate;
                LowerNoThanks.Text = NPSPrompt.NPSResources.Resource.NoThanks;
            }
            else
            {
                System.Windows.Application.Current.MainWindow.Height = 300;
                UpperThanks.Visibility = Visibility.Hidden;
                TextBlock1.Visibility = Visibility.Visible;
                TextBlock1.Text = NPSPrompt.NPSResources.Resource.Experience;
                RatingButton.Visibility = Visibility.Visible;
                RatingButton.Content = NPSPrompt.NPSResources.Resource.Feedback;
                LowerNoThanks.Text = NPSPrompt.NPSResources.Resource.NoThanks;
            }
            // Stored for OnClick, which hands it to NPSRating once the button is pressed.
            ratingValue = rtFive.Value;
        }

        /// <summary>
        /// The branch is chosen from rtFive directly, while the score written to the registry comes
        /// from ratingValue.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (rtFive.Value > 3)
            {
                Process.Start("https://www.microsoft.com/en-in/store/p/obrotro-receiver/STORE_PRODUCT_ID?rtc=1");         // !! Update the store link if the application id changes.
                // Shutdown returns to this method, so the registry writes below still run after
                // either branch.
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // For a score of 2 the subject is the MailExperience text followed by " 2"; the
                // system details are refreshed just before the body is built.
                string subject = NPSPrompt.NPSResources.Resource.MailExperience + " " + rtFive.Value.ToString();
                GetSystemInformation();
                StringBuilder body = new StringBuilder();
                body.AppendLine(NPSPrompt.NPSResources.Resource.DeviceDetails);
                body.AppendLine(NPSPrompt.NPSResources.Resource.ReceiverVersion + " " + ReceiverVersion);
                body.AppendLine(NPSPrompt.NPSResources.Resource.Machinename + " " + Machinename);
                body.AppendLine(NPSPrompt.NPSResources.Resource.WindowsVersion + " " + OsVersion);
                body.AppendLine(NPSPrompt.NPSResources.Resource.OS + " " + Is64BitOperatingSystem.ToString());
                body.AppendLine(NPSPrompt.NPSResources.Resource.CPU + " " + ProcessorCount);
                body.AppendLine(NPSPrompt.NPSResources.Resource.OSName + " " + OSName);
                body.AppendLine(NPSPrompt.NPSResources.Resource.BuildNumber + " " + BuildNumber);
                body.AppendLine(NPSPrompt.NPSResources.Resource.ServicePackMajorVersion + " " + ServicePackMajorVersion);
                body.AppendLine(NPSPrompt.NPSResources.Resource.ServicePackMinorVersion + " " + ServicePackMinorVersion);
                body.AppendLine(NPSPrompt.NPSResources.Resource.FreePhysicalMemory + " " + FreePhysicalMemory);
                body.AppendLine(NPSPrompt.NPSResources.Resource.OSType + " " + OSType);
                body.AppendLine(NPSPrompt.NPSResources.Resource.SizeStoredInPagingFiles + " " + SizeStoredInPagingFiles);
                // Blank lines set the MailFeedback prompt apart from the device details and leave
                // space after it.
                body.AppendLine();
                body.AppendLine();
                body.AppendLine();
                body.AppendLine(NPSPrompt.NPSResources.Resource.MailFeedback);
                body.AppendLine();
                body.AppendLine();
                body.AppendLine();
                body.AppendLine();
                body.AppendLine();

                // EscapeUriString percent-encodes the spaces and line breaks of subject and body,
                // so the whole message fits into one mailto URI that is passed to Process.Start.
                Process.Start(Uri.EscapeUriString(String.Format("mailto:{0}?Subject={1}&Body={2}", "feedback@feedback.example", subject, body)));
                System.Windows.Application.Current.Shutdown();
            }

            // Both branches write 0; the null branch goes through CreateSubKey, which creates
            // HKCU\NPS if it does not exist yet.
            ReturnValue = Registry.GetValue(@"HKEY_CURRENT_USER\NPS", "NPS_SessionCounter", null); // !! Update the registry value if the Session Counter changes.
            if (ReturnValue == null)
            {
                RegistryKey reg = Registry.CurrentUser.CreateSubKey("NPS"); // !! Update the registry directory if the directory changes.
                reg.SetValue("NPS_SessionCounter", 0);
                reg.Close();
            }
            else
            {
                RegistryKey reg = Registry.CurrentUser.OpenSubKey("NPS", true);
                reg.SetValue("NPS_SessionCounter", 0);
                reg.Close();
            }

            // Writes the stored score, which is 0 if the rating never changed before the click.
            NPSRating(ratingValue);
        }

        /// <summary>
        /// The no-thanks link stores a rating of 1, and NPSRating also resets the session counter.
        /// </summary>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Close the NPS Prompt
            System.Windows.Application.Current.Shutdown();

            // Update the registry if the user selects the No Thanks option
            NPSRating(1);
        }

        /// <summary>
        /// Writes ratingValue and Upgrade = 0 under HKCU\NPS, then sets NPS_SessionCounter to 0.
        /// When NPSRatingValue is missing, CreateSubKey creates the key or opens the existing one,
        /// so the writable OpenSubKey further down finds the key.
        /// </summary>
        public void NPSRating(int ratingValue)
        {
            int sessionCounter = 0;
            int upgrade = 0;
            ReturnValue = Registry.GetValue(@"HKEY_CURRENT_USER\NPS", "NPSRatingValue", null); // Update the registry value if the NPS value changes.
            if (ReturnValue == null)
            {
                RegistryKey reg = Registry.CurrentUser.CreateSubKey("NPS"); // Update the registry directory if the directory changes.
                reg.SetValue("NPSRatingValue", ratingValue);     // Update with the correct NPS Value.
                reg.SetValue("Upgrade", upgrade);
                reg.Close();
            }
            else
            {
                RegistryKey reg = Registry.CurrentUser.OpenSubKey("NPS", true);
                reg.SetValue("NPSRatingValue", ratingValue);    // Update with the correct NPS Value.
                reg.SetValue("Upgrade", upgrade);
                reg.Close();
            }

            ReturnValue = Registry.GetValue(@"HKEY_CURRENT_USER\NPS", "NPS_SessionCounter", null); // Update the registry value if the Session Counter changes.

            // The first block has already created or opened HKCU\NPS, so this writable open
            // returns the key.
            RegistryKey npsKey = Registry.CurrentUser.OpenSubKey("NPS", true);
            npsKey.SetValue("NPS_SessionCounter", sessionCounter);                     // Update with the correct Session Counter value
            npsKey.Close();
        }

        /// <summary>
        /// Environment values are read first, then the Win32_OperatingSystem WMI class; if the
        /// query returned several instances, each would overwrite the fields in turn, leaving the
        /// last one's values.
        /// </summary>
        public void GetSystemInformation()
        {
            OsVersion = System.Environment.OSVersion.ToString();
            SystemDirectory = System.Environment.SystemDirectory.ToString();
            ProcessorCount = System.Environment.ProcessorCount.ToString();
            Version = System.Environment.Version.ToString();
            Machinename = System.Environment.MachineName.ToString();
            Is64BitOperatingSystem = System.Environment.Is64BitOperatingSystem;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectCollection operatingSystems = searcher.Get();
            foreach (ManagementObject operatingSystem in operatingSystems)
            {
                OSName = operatingSystem["Caption"].ToString();
                BuildNumber = operatingSystem["BuildNumber"].ToString();
                ServicePackMajorVersion = operatingSystem["ServicePackMajorVersion"].ToString();
                ServicePackMinorVersion = operatingSystem["ServicePackMinorVersion"].ToString();
                FreePhysicalMemory = operatingSystem["FreePhysicalMemory"].ToString();
                OSType = operatingSystem["OSType"].ToString();
                SizeStoredInPagingFiles = operatingSystem["SizeStoredInPagingFiles"].ToString();
                // Each management object is disposed inside the loop, and the collection and
                // searcher after it.
                operatingSystem.Dispose();
            }
            operatingSystems.Dispose();
            searcher.Dispose();

            // When CurrentVersion is missing it is seeded with 0 and ReceiverVersion is not set;
            // the mail line then ends with the label and a space, because concatenating null adds
            // nothing.
            ReturnValue = Registry.GetValue(@"HKEY_CURRENT_USER\NPS", "CurrentVersion", null); // !! Update the registry value if the Current Version changes.
            if (ReturnValue == null)
            {
                RegistryKey reg = Registry.CurrentUser.CreateSubKey("NPS");
                reg.SetValue("CurrentVersion", 0);
                reg.Close();
            }
            else
            {
                ReceiverVersion = ReturnValue.ToString();
            }
        }
    }
}
