/*
 * Defines a contract for setting a share control type and reading back the current one.
 */
namespace Norvomex.Share.Adapter
{
    public interface IControllor
    {
        void SetShareControlType(ShareControlType type);
        ShareControlType GetCurrentShareControlType();
    }
}
