/*
 * Turns a bound file or folder path into a 96-pixel thumbnail image for display. If the path is
 * unusable or thumbnail creation fails, it returns the pack URI of a default file icon instead.
 * Failures are logged, not thrown, so the binding always gets a value.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using NLog;
using Norvomex.Extensions;
using Norvomex.Foundation.Helper;

namespace Norvomex.Converter
{
    public class FileIconConverter : IValueConverter
    {
        private const int DefaultIconSize = 96;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var filePath = value as string;
                // Non-string values become null here and skip straight to the default icon.
                if (!string.IsNullOrEmpty(filePath))
                {
                    // Both files and directories are accepted; a path that no longer exists falls
                    // through to the default.
                    if (File.Exists(filePath) || Directory.Exists(filePath))
                    {
                        // The using block disposes the source bitmap on exit, so it must be
                        // converted to a BitmapSource before the return leaves the block.
                        using (var bitmap = ThumbnailHelper.GetThumbnailBitmap(filePath, DefaultIconSize, DefaultIconSize))
                        {
                            return bitmap.ToBitmapSource();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Convert: Caught unexpected exception.");
            }
            // Reached for null, empty or missing paths and after any caught exception.
            return "/Norvomex.Resource;component/Image/Item/FileDefault.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
