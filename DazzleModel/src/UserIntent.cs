namespace Dazzle.Model
{
    public enum UIState
    {
        Idle,
        Picker_PreSplash,
        Picker_PostSplash,
        Bubble,
        Dialogs,
        SelfSerivceOFF,
    }

    /// <summary>
    /// The numbers are set explicitly, so reordering the members keeps each stored or compared code
    /// the same.
    /// </summary>
    public enum ValidateURLStatus
    {
        Success = 0,
        FormatError = 1,
        CertificateError = 2,
        ComunicationError = 3,
    }
    /// <summary>
    /// Members have no set numbers, so inserting or reordering them changes the value of every
    /// later member.
    /// </summary>
    public enum UserIntent
    {
        Unknown,
        Refresh,
        Launch,
        Login,
        Reconnect,
        Background,     // Unauthenticated performance scenario

        Configure,      // All pacts are off, AA gone, SS gone, anything goes...
        Automation,     // Triggered by an Automation tag, so give UsageData extra attribution

        Subscribe,      // Directed at a specific server if user, or a specific provider if admin
        UnSubscribe,    // Directed at a specific server if user, or a specific provider if admin

        Logoff,
        LogoffTimer,
    }
    
}
