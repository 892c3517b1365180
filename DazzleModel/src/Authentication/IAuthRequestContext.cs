/*
 * Contract for one disposable authenticated request: prepare it, read its headers and translated
 * URL, set a reference URL, and report back the HTTP response or the failure reason.
 */
using System;
using System.Collections.Generic;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    public interface IAuthRequestContext : IDisposable
    {
        string[] GetHeaders();
        string GetTranslatedUrl();
        void SetReferenceUrl(string referenceurl);
        AuthenticationResult Prepare();
        void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers);
        void ReportHttpFailure(HttpFailureReason failReason);
    }
}
