/*
 * Default request factory: each BuildRequest call returns a new HttpRequest.
 */
using SSOnChecker.Http;

namespace SSOnChecker
{
    public class HttpRequestFactory : IHttpRequestFactory
    {
        public IHttpRequest BuildRequest()
        {
            return new HttpRequest();
        }
    }
}
