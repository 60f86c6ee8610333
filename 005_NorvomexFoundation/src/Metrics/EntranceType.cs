namespace Norvomex.Foundation.Metrics
{
    /// <summary>
    /// How the user came to a file transfer, reported with the transfer metrics.
    /// </summary>
    public enum EntranceType
    {
        None,
        Send,
        Receive,
        ConnectAndroid
    }
}
