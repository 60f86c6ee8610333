/*
 * Converts a GDI+ Bitmap to a WPF BitmapSource through a GDI bitmap handle, and returns null if
 * the conversion throws.
 */
using Norvomex.Foundation.Native;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Norvomex.Extensions
{
  public static  class BitmapExtension
    {
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource value = null;
            try
            {
                value = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            { }
            finally
            {
                // The handle from GetHbitmap is released here whether the conversion succeeded or
                // failed.
                NativeMethods.DeleteObject(hBitmap);
            }
            return value;
        }
    }
}
