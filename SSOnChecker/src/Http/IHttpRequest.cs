using System;

namespace SSOnChecker.Http
{
    /// <summary>
    /// One HTTP request; Method defaults to GET, and Body, when set, is sent as UTF-8.
    /// </summary>
    public interface IHttpRequest
    {
        Uri Url { get; set; }
        string Method { get; set; }
        string Accept { get; set; }
        string ContentType { get; set; }
        string Body { get; set; }

        /// <summary>
        /// The server's answer, whatever its status; throws only when no answer came.
        /// </summary>
        HttpResponse GetResponse();
    }
}
