using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Norvomex.Foundation.Helper
{
    public static class ThumbnailHelper
    {
        /// <summary>
        /// The image scaled to fit width × height, keeping its proportions; a smaller image keeps
        /// its size.
        /// </summary>
        public static Bitmap GetThumbnailBitmap(string path, int width, int height)
        {
            using (var image = Image.FromFile(path))
            {
                double scale = Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
                int w = Math.Max(1, (int)(image.Width * scale));
                int h = Math.Max(1, (int)(image.Height * scale));
                var bitmap = new Bitmap(w, h);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, w, h);
                }

                return bitmap;
            }
        }
    }
}
