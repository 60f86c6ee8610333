/*
 * Shared, writable record of the transfer entrance type, starting at None.
 */
namespace Norvomex.Foundation.Metrics
{
    public class FileTransferEntranceHelper
    {
        public static EntranceType entranceType = EntranceType.None;
    }
}
