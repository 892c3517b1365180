/*
 * Contract for a disposable authentication-manager connection: it creates request contexts and
 * HTTP request objects, builds trampoline URLs, checks or ends logons per token service or
 * overall, and raises StatusChanged.
 */
using System;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    public interface IAuthManagerConnection : IDisposable
    {
        void ClearAllCredentials();
        IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags);
        void LogOff();
        void LogOffAuthService(string authTokenServiceUrl);
        void CancelAllCalls();
        IAMHttpRequest CreateAMHttpRequest();
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        event UIStatusChangeDelegate StatusChanged;
        
        /// <summary>
        /// outTrampolineUrl is passed by ref, so the caller must supply an assigned variable, which
        /// the implementation may replace.
        /// </summary>
        AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl);
    }
}
