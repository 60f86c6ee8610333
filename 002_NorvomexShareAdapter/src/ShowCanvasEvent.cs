/*
 * Declares a callback that passes one boolean flag telling handlers whether to show the canvas.
 */
namespace Norvomex.Share.Adapter
{
    public delegate void ShowCanvasEvent(bool bShow);
}
