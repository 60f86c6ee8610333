/*
 * Holds fixed layout data for the device panel: a lazily built table that maps slot index to grid
 * cell and pixel offset, plus the avatar and label sizes every panel button uses.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Views.Contorls
{
    public class TargetDevicesPanelVisualData
    {
        /// <summary>
        /// Built on the first read of Positions and then shared by every panel.
        /// </summary>
        private static IDictionary<int, PositionInPanel> _positions;

        public static IDictionary<int, PositionInPanel> Positions
        {
            get
            {
                // 最多显示5个设备
                if (_positions == null)
                {
                    // Slots 0 to 2 fill row 0 and slots 3 to 5 fill row 1; slot 5 holds the
                    // show-all button. Outer slots move down 30. In row 0 they are pushed outward
                    // by 10, and in row 1 they are pulled inward by 20.
                    _positions = new Dictionary<int, PositionInPanel>() {
                        { 0, new PositionInPanel(0, 0, -10, 30) },
                        { 1, new PositionInPanel(0, 1 ) },
                        { 2, new PositionInPanel(0, 2, 10, 30) },
                        { 3, new PositionInPanel(1, 0, 20, 30) },
                        { 4, new PositionInPanel(1, 1) },
                        { 5, new PositionInPanel(1, 2, -20, 30) }
                    };
                }

                return _positions;
            }
        }

        public static double DeviceAvartarBackgroundWidth { get { return 70; } }

        public static double DeviceAvartarBackgroundHeight { get { return DeviceAvartarBackgroundWidth; } }

        /// <summary>
        /// Half the 70 width gives a radius of 35, which turns the square background into a circle.
        /// </summary>
        public static CornerRadius DeviceAvartarBackgroundCornerRadius { get { return new CornerRadius(DeviceAvartarBackgroundWidth / 2); } }

        public static Thickness DeviceAvartarBackgroundMargin { get { return new Thickness(0); } }

        public static double DeviceAvartarImageWidth { get { return 70; } }

        public static double DeviceAvartarImageHeight { get { return DeviceAvartarImageWidth; } }

        public static Thickness DeviceAvartarImageMargin { get { return new Thickness(0); } }

        public static double DeviceNameTextMaxWidth { get { return 110; } }

        public static double DeviceNameTextFontSize { get { return 11; } }

        public static Thickness DeviceNameTextMargin { get { return new Thickness(0); } }

        public static Orientation DeviceAvatarNameOrientation { get { return Orientation.Vertical; } }
    }

    /// <summary>
    /// A grid cell plus a render offset in device-independent pixels. The offsets default to zero,
    /// for buttons that stay centred in their cell.
    /// </summary>
    public class PositionInPanel
    {
        public PositionInPanel(int row, int column, double xOffset = 0, double yOffset = 0)
        {
            this.Row = row;
            this.Column = column;
            this.XOffset = xOffset;
            this.YOffset = yOffset;
        }

        public int Row { get; set; }
        public int Column { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }
}
