namespace SSOnChecker.Http
{
    /// <summary>
    /// Makes the requests the store checks send, replaceable through Dependencies.Http.
    /// </summary>
    public interface IHttpRequestFactory
    {
        IHttpRequest BuildRequest();
    }
}
