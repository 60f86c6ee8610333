using System;
using System.Globalization;
using System.Windows.Data;
using ZXing;
using ZXing.Common;

namespace Norvomex.Converter
{
    /// <summary>
    /// Draws a text (the QR scan text, a download link) as a QR code image.
    /// </summary>
    public class QRCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var writer = new ZXing.Presentation.BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 200, Height = 200, Margin = 0 }
            };
            return writer.Write(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
