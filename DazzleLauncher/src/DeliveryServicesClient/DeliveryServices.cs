using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Dazzle.Model.Authentication;
using DeliveryServicesClient.DeliveryServices.Requests;
using DeliveryServicesClient.DeliveryServices.Responses;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// A request to a delivery service, sent with GET; its Content is not sent.
    /// </summary>
    public class DSWebRequest
    {
        public DSWebRequest(Uri url)
        {
            Url = url;
            Method = HttpMethod.Get;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public Uri Url { get; set; }
        public HttpMethod Method { get; set; }
        public string Content { get; set; }
        public Dictionary<string, string> Headers { get; private set; }
    }
}

namespace DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The answer of a delivery service, whatever its status.
    /// </summary>
    public class DSWebResponse
    {
        private readonly List<string> headers = new List<string>();

        public HttpStatusCode Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }

        /// <summary>
        /// True when the request was cancelled before an answer came.
        /// </summary>
        public bool WasCancelled { get; set; }

        /// <summary>
        /// Each header as "Name: value".
        /// </summary>
        public IEnumerable<string> GetAllHeaders()
        {
            return headers;
        }

        internal void AddHeader(string name, string value)
        {
            headers.Add(name + ": " + value);
        }
    }
}

namespace DeliveryServicesClient.DeliveryServices
{
    public enum HttpMethod
    {
        Get,
    }

    /// <summary>
    /// Sends a request with HttpWebRequest and returns the answer for every status; only a request
    /// that gets no answer at all throws (a cancelled one comes back with WasCancelled).
    /// </summary>
    public class BasicDeliveryWebService
    {
        public DSWebResponse SendAndReceive(DSWebRequest request)
        {
            var http = (HttpWebRequest)WebRequest.Create(request.Url);
            foreach (var header in request.Headers)
            {
                http.Headers[header.Key] = header.Value;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)http.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    return new DSWebResponse { WasCancelled = true, Content = new byte[0] };
                }
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }

            using (response)
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                var result = new DSWebResponse { Status = response.StatusCode, ContentType = response.ContentType, Content = content.ToArray() };
                foreach (string name in response.Headers.AllKeys)
                {
                    result.AddHeader(name, response.Headers[name]);
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Sends each request inside a request context of the sign-in connection: the context is
    /// prepared first, its headers and translated URL are used, and one outcome is reported back.
    /// </summary>
    public class AuthenticatingDeliveryWebService
    {
        private readonly IAuthManagerConnection connection;
        private readonly BasicDeliveryWebService service;

        public AuthenticatingDeliveryWebService(IAuthManagerConnection connection, BasicDeliveryWebService service)
        {
            this.connection = connection;
            this.service = service;
        }

        /// <summary>
        /// displayName names the request to the user when the sign-in service asks for credentials;
        /// referenceUrl is the store it belongs to. Throws DSAuthException when the context can't
        /// be prepared.
        /// </summary>
        public DSWebResponse SendAndReceive(DSWebRequest request, bool allowUi, string displayName, string referenceUrl)
        {
            using (IAuthRequestContext context = connection.CreateRequestContext(request.Url.AbsoluteUri, displayName, Flags(allowUi)))
            {
                context.SetReferenceUrl(referenceUrl);
                AuthenticationResult prepared = context.Prepare();
                if (prepared != AuthenticationResult.Success)
                {
                    throw new DSAuthException(prepared);
                }
                foreach (string header in context.GetHeaders())
                {
                    int colon = header.IndexOf(':');
                    request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                }
                request.Url = new Uri(context.GetTranslatedUrl());

                DSWebResponse response;
                try
                {
                    response = service.SendAndReceive(request);
                }
                catch (WebException)
                {
                    context.ReportHttpFailure(HttpFailureReason.Unknown);
                    throw;
                }
                if (response.WasCancelled)
                {
                    context.ReportHttpFailure(HttpFailureReason.Unknown);
                }
                else
                {
                    context.ReportHttpResponse((uint)response.Status, response.GetAllHeaders().ToList());
                }
                return response;
            }
        }

        /// <summary>
        /// Asks the connection for a URL that signs the browser in before it opens url; throws
        /// DSAuthException when it can't.
        /// </summary>
        public void GenerateTrampolineUrlForAuth(string url, bool allowUi, string referenceUrl, ref string trampolineUrl)
        {
            string generated = null;
            AuthenticationResult result = connection.GenerateTrampolineUrl(url, Flags(allowUi), referenceUrl, ref generated);
            if (result != AuthenticationResult.Success)
            {
                throw new DSAuthException(result);
            }
            trampolineUrl = generated;
        }

        private static AuthenticationFlags Flags(bool allowUi)
        {
            return allowUi ? AuthenticationFlags.AllowUI : AuthenticationFlags.None;
        }
    }
}
