namespace Dazzle.Launcher
{
    /// <summary>
    /// Outcome of one launch method; Launch picks the message for the user from these.
    /// </summary>
    public enum LaunchResult
    {
        Success,
        Cancelled,
        Error,
        NoCredentials,
        CouldNotContactStore,
        CouldNotFindStore,
        MissingSoftware,
        NotDownloaded,
        CertificateError,
        PassthroughClientError,
        SessionLimitExceeded,
        AppRemoved,
    }

    /// <summary>
    /// Where this machine is, as the AppReceiver library sees it for a store.
    /// </summary>
    public enum NetworkLocation : uint
    {
        NetworkLocationDeciding,
        NetworkLocationNone,
        NetworkLocationLAN,
        NetworkLocationVPN,
        NetworkLocationOutside,
        NetworkLocationHotspot,
    }

    /// <summary>
    /// Result of the AppReceiver library's connectivity check, which may start a VPN.
    /// </summary>
    public enum VPNStatus
    {
        AR_STATUS_SUCCESS,
        AR_STATUS_VPN_STARTED,
        AR_STATUS_VPN_CONNECTED,
        AR_STATUS_VPN_LAUNCHED,
        AR_STATUS_VPN_ALREADY_CONNECTED,
        AR_STATUS_VPN_NO_CREDENTIALS,
    }
}
