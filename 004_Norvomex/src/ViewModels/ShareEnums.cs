namespace Norvomex.ViewModels
{
    /// <summary>
    /// The part this client plays in a share. Stored in the history as its integer value, so the
    /// member order must stay.
    /// </summary>
    public enum ShareRole
    {
        None,
        Sender,
        Receiver
    }

    /// <summary>
    /// The steps shown by the sender and receiver navigators.
    /// </summary>
    public enum SharePhase
    {
        ChooseRole,
        PickFiles,
        ChooseReceiver,
        SendFiles,
        BroadcastSignal,
        ReceiveFiles
    }

    /// <summary>
    /// The state of the connection to the chosen peer.
    /// </summary>
    public enum ConnectionStatus
    {
        Connecting,
        Connected,
        ConnectFailed,
        Disconnected,
        ConnectRejected
    }

    /// <summary>
    /// The state of the whole transfer of the picked items.
    /// </summary>
    public enum TransferStatus
    {
        Preparing,
        Pending,
        Transferring,
        TransferFinished,
        TransferFailed
    }
}
