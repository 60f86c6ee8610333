namespace Norvomex.Foundation.IO
{
    /// <summary>
    /// The I/O buffer service that CoreManager registers as a singleton in the service locator.
    /// </summary>
    public class IOBufferManager
    {
    }
}
