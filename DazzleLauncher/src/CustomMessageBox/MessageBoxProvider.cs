using System.Windows;

namespace Dazzle.Launcher.CustomMessageBox
{
    /// <summary>
    /// The launcher's messages, as WPF message boxes titled with the client's name.
    /// </summary>
    public static class MessageBoxProvider
    {
        public static MessageBoxResult Show(string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            return MessageBox.Show(message, CommonResource.MessageBoxTitle, buttons, image);
        }

        /// <summary>
        /// Shown above every other window, through a hidden topmost owner.
        /// </summary>
        public static MessageBoxResult ShowTopMost(string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            var owner = new Window
            {
                Topmost = true,
                ShowInTaskbar = false,
                WindowStyle = WindowStyle.None,
                Width = 0,
                Height = 0,
                Left = -100,
                Top = -100,
            };
            owner.Show();
            try
            {
                return MessageBox.Show(owner, message, CommonResource.MessageBoxTitle, buttons, image);
            }
            finally
            {
                owner.Close();
            }
        }

        /// <summary>
        /// A heading line above the message.
        /// </summary>
        public static MessageBoxResult ShowTopMost(string heading, string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            return ShowTopMost(heading + "\n\n" + message, buttons, image);
        }
    }
}
