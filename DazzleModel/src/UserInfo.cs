using System.Net.Mail;

namespace Dazzle.Model
{
    /// <summary>
    /// UserInfo is designed to be attached to a provider, and provides any
    /// additional information we can collect about the user.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Plain fields; either may be null when the information was not collected.
        /// </summary>
        public string EmailAddress;
        public string DisplayName;
    }
}
