/*
 * Declares a callback whose handler must assign an integer that the invoking code then reads back.
 */
namespace Norvomex.Share.Adapter
{
    public delegate void ConfirmEvent(out int value);
}
