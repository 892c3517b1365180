// Stand-in for the maker's AuthManager client library (its client types and a connection to
// the sign-in service). No sign-in service is here: the connection lets every request through
// unchanged.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Outcome of preparing a request or generating a trampoline URL.
    /// </summary>
    public enum AuthenticationResult
    {
        Success,
    }

    /// <summary>
    /// Options for a request context or a trampoline URL.
    /// </summary>
    [Flags]
    public enum AuthenticationFlags
    {
        None = 0,
        AllowUI = 1,
    }

    /// <summary>
    /// Why a request got no HTTP status back.
    /// </summary>
    public enum HttpFailureReason
    {
        Unknown,
    }

    /// <summary>
    /// Raised when the sign-in service's UI status changes.
    /// </summary>
    public delegate void UIStatusChangeDelegate(object sender, EventArgs e);

    /// <summary>
    /// An HTTP request made through the sign-in service.
    /// </summary>
    public interface IAMHttpRequest
    {
    }
}
