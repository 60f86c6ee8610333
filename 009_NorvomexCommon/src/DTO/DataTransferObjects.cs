namespace Norvomex.Common.DTO
{
    /// <summary>
    /// Holds the namespace of the data transfer objects, which the Foundation's discovery imports.
    /// </summary>
    internal static class DataTransferObjects
    {
    }
}
