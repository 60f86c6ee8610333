using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Norvomex.Foundation.Core;
using Norvomex.Model;

namespace Norvomex.View
{
    /// <summary>
    /// Shows the photos a phone plays to this PC, with the transfer rate of the one arriving.
    /// </summary>
    public partial class PhotoShowcaseWindow : Window
    {
        /// <summary>
        /// Raised when the user presses Esc to stop the showcase.
        /// </summary>
        public event Action PlaytoWindowEscReceived;

        public PhotoShowcaseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the received photo.
        /// </summary>
        public void Showcase(CoreFileInfo file)
        {
            if (file == null)
                return;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(file.FullName);
            image.EndInit();
            photo.Source = image;
        }

        /// <summary>
        /// Shows progress and speed of the photo being transferred.
        /// </summary>
        public void ShowTransferRate(ItemInfo item)
        {
            tbRate.DataContext = item;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                PlaytoWindowEscReceived?.Invoke();
            }
        }
    }
}
