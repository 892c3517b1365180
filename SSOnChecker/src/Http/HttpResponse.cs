using System.Collections.Generic;
using System.Net;

namespace SSOnChecker.Http
{
    public class HttpResponse
    {
        public HttpStatusCode HttpCode { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Header names are matched without regard to case.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
    }
}
