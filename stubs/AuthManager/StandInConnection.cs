// Stand-in for a connection to the sign-in service of the maker's AuthManager. No sign-in service
// is here: every request is prepared unchanged (no extra headers, the same URL), and a trampoline
// URL is the URL it is asked to wrap.
using System;
using System.Collections.Generic;
using Dazzle.Model.Authentication;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public class StandInConnection : IAuthManagerConnection
    {
        /// <summary>
        /// The stand-in's status never changes.
        /// </summary>
        public event UIStatusChangeDelegate StatusChanged
        {
            add { }
            remove { }
        }

        public IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags)
        {
            return new RequestContext(url);
        }

        public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            outTrampolineUrl = serviceUrl;
            return AuthenticationResult.Success;
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            // Answers false for every URL, so callers always see no logon to the auth service; a
            // real connection would report a logon after one succeeds.
            return false;
        }

        public IAMHttpRequest CreateAMHttpRequest()
        {
            throw new NotSupportedException("No sign-in service is here.");
        }

        public void ClearAllCredentials()
        {
        }

        public void LogOff()
        {
        }

        public void LogOffAuthService(string authTokenServiceUrl)
        {
        }

        public void CancelAllCalls()
        {
        }

        public void Dispose()
        {
        }

        private class RequestContext : IAuthRequestContext
        {
            private readonly string url;

            public RequestContext(string url)
            {
                this.url = url;
            }

            public AuthenticationResult Prepare()
            {
                return AuthenticationResult.Success;
            }

            public string[] GetHeaders()
            {
                return new string[0];
            }

            public string GetTranslatedUrl()
            {
                return url;
            }

            public void SetReferenceUrl(string referenceurl)
            {
            }

            public void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers)
            {
            }

            public void ReportHttpFailure(HttpFailureReason failReason)
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
