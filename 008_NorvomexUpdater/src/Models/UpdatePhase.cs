/*
 * Lists the stages that an update run can be reported in.
 */
namespace Norvomex.Updater.Models
{
    public enum UpdatePhase
    {
        Unkonwn,
        Waiting,
        Preparing,
        Checking,
        Downloading,
        Finished,
        Failed,
        Reserved,
    }
}
