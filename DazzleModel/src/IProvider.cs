namespace Dazzle.Model
{
    /// <summary>
    /// A store the user has added; it lists resources and is asked for their launch files.
    /// </summary>
    public interface IProvider
    {
        /// <summary>
        /// Address the provider was configured with.
        /// </summary>
        string ConfigURL { get; }

        string FriendlyName { get; }

        /// <summary>
        /// allowCredUi says whether the user may be prompted.
        /// </summary>
        UserInfo GetUserInfo(bool allowCredUi);
    }
}
