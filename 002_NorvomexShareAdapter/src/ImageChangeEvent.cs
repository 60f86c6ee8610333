/*
 * Declares a callback that receives an image file path as a single string argument.
 */
namespace Norvomex.Share.Adapter
{
    public delegate void ImageChangeEvent(string imagefilepath);
}
