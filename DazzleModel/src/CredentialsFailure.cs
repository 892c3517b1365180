namespace Dazzle.Model
{
    /// <summary>
    /// Reason a credential prompt ended. Cancelled can hide a real failure, so don't assume a
    /// second dialog step follows.
    /// </summary>
    public enum CredentialsFailure
    {
        Cancelled, // in general any time the dialog was canceled, even for failure cases. when cancelled is returned you probably don't have a 2nd step dialog panel available for future *interaction*.

        None, // generally here when no failure reason seen, such as first step dialog but also things returned from some other plugins

        BadCredentials,
        PasswordExpired,
        AccountExpired,
        AccountLockedOut,
        AccountDisabled,
        OutsideLogonHours,
        AuthenticatorError
    }
}
