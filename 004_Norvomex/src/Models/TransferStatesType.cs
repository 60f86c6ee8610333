namespace Norvomex.Models
{
    /// <summary>
    /// The state of one shared item in the transfer list.
    /// </summary>
    public enum TransferStatesType
    {
        Default,
        Pending,
        Wait,
        Transfer,
        Completed,
        CompletedButDelete,
        Cancel,
        Error
    }
}
