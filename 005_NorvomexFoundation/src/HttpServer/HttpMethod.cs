namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// Request methods, parsed from the request line without regard to case.
    /// </summary>
    public enum HttpMethod
    {
        Unknown,
        Get,
        Head,
        Post,
        Put,
        Delete,
        Options,
        Trace,
        Connect
    }
}
