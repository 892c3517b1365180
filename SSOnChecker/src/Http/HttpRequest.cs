/*
 * Builds one HttpWebRequest from the settable properties, writes an optional UTF-8 body, then
 * reads status, body text and headers into a plain HttpResponse. Error statuses reach the caller
 * through a WebException and are unwrapped there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SSOnChecker.Http
{
    /// <summary>
    /// Sends the request with HttpWebRequest. Every status is a response, 401 and 300 included; only
    /// a request that gets no response at all throws.
    /// </summary>
    public class HttpRequest : IHttpRequest
    {
        public Uri Url { get; set; }
        public string Method { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public string Body { get; set; }

        public HttpResponse GetResponse()
        {
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = Method ?? "GET";
            request.Accept = Accept;
            request.ContentType = ContentType;
            // Without this, a 3xx would be followed and the caller would see the target's answer
            // instead of the redirect itself.
            request.AllowAutoRedirect = false;
            if (Body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Body);
                // Opening the request stream starts sending, so Method, Accept and ContentType
                // must already be set.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // HttpWebRequest throws for 4xx and 5xx statuses; the response travels on the
                // exception.
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }

            // The response and its reader are closed before returning, so the result holds only
            // read strings.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string name in response.Headers.AllKeys)
                {
                    headers[name] = response.Headers[name];
                }
                return new HttpResponse { HttpCode = response.StatusCode, Body = reader.ReadToEnd(), Headers = headers };
            }
        }
    }
}
