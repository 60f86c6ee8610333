using System.Globalization;
using System.Windows.Media;
using Norvomex.Converter;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// Shows a QR code of the mobile app's download page.
    /// </summary>
    public partial class ShowMobileQRCode : DialogWindow
    {
        public ShowMobileQRCode()
        {
            InitializeComponent();
            qrImage.Source = (ImageSource)new QRCodeConverter().Convert(
                "http://www.fileshare-app.example/", typeof(ImageSource), null, CultureInfo.CurrentCulture);
        }
    }
}
