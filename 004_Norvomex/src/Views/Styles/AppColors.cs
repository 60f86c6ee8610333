/*
 * Supplies the brushes and resource keys the views use for borders, the navigator's node states
 * and the circle-wave drawing. Most brush getters read SystemParameters.HighContrast on every
 * access. When it is on they return a system color brush; when it is off they return a fixed RGB
 * color or another property of this class. Several node-state properties delegate to one another,
 * so changing one color can change others. The ResourceKey members at the end return SystemColors
 * keys for resource lookup instead of brush values.
 */
using System.Windows;
using System.Windows.Media;

namespace Norvomex.Views.Styles
{
    /// <summary>
    /// Nothing is cached, so each getter reflects the high-contrast setting at the moment it is
    /// read. A brush a view has already taken keeps its color until the property is read again.
    /// </summary>
    public static class AppColors
    {
        public static Brush NorvomexBorderBrush
        {
            // This property and the next two have no high-contrast branch, because the system
            // brushes they return already follow the active theme.
            get { return SystemColors.ActiveBorderBrush; }
        }

        public static Brush NorvomexWindowBrush
        {
            get { return SystemColors.WindowBrush; }
        }

        public static Brush NorvomexControlTextBrush
        {
            get { return SystemColors.ControlTextBrush; }
        }

        /// <summary>
        /// Gets the navigator node not started outline border brush.
        /// </summary>
        /// <value>
        /// The navigator node not started outline border brush.
        /// </value>
        public static Brush NavigatorNodeNotStartedOutlineBoderBrush
        {
            // The not-started border reuses the finished border in both modes, and
            // NavigatorNodeNotStartedIndexForeground reuses this property, so all three resolve to
            // the same color.
            get { return NavigatorNodeFinishedOutlineBoderBrush; }
        }

        public static Brush NavigatorNodeNotStartedOutlineBackground
        {
            // Always white, even under high contrast, unlike the ongoing and finished node
            // backgrounds.
            get { return Brushes.White; }
        }

        public static Brush NavigatorNodeNotStartedIndexForeground
        {
            get { return NavigatorNodeNotStartedOutlineBoderBrush; }
        }

        public static Brush NavigatorNodeNotStartedDescriptionForeground
        {
            // Shares the ongoing description color, so not-started and ongoing nodes show the same
            // description text color in both modes.
            get { return NavigatorNodeOngoingDescriptionForeground; }
        }

        /// <summary>
        /// Gets the navigator node ongoing outline border brush.
        /// </summary>
        /// <value>
        /// The navigator node ongoing outline border brush.
        /// </value>
        public static Brush NavigatorNodeOngoingOutlineBoderBrush
        {
            get
            {
                // In normal mode each read allocates a new SolidColorBrush, so two reads return
                // distinct instances that are equal only in color.
                return SystemParameters.HighContrast
                    ? SystemColors.ActiveBorderBrush
                    : new SolidColorBrush(Color.FromRgb(10, 123, 163));
            }
        }

        public static Brush NavigatorNodeOngoingOutlineBackground
        {
            get
            {
                // In normal mode an ongoing node is filled with the finished border color; under
                // high contrast it takes HighlightBrush, the same as
                // NavigatorNodeFinishedOutlineBackground.
                return SystemParameters.HighContrast
                    ? SystemColors.HighlightBrush
                    : NavigatorNodeFinishedOutlineBoderBrush;
            }
        }

        public static Brush NavigatorNodeOngoingIndexForeground
        {
            get
            {
                // Matches the finished index foreground in both modes: HighlightTextBrush under
                // high contrast, which pairs with the HighlightBrush background, and white
                // otherwise.
                return SystemParameters.HighContrast
                    ? SystemColors.HighlightTextBrush
                    : NavigatorNodeFinishedIndexForeground;
            }
        }

        public static Brush NavigatorNodeOngoingDescriptionForeground
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowTextBrush
                    : new SolidColorBrush(Color.FromRgb(101, 101, 101));
            }
        }

        /// <summary>
        /// Gets the navigator node finished outline border brush.
        /// </summary>
        /// <value>
        /// The navigator node finished outline border brush.
        /// </value>
        public static Brush NavigatorNodeFinishedOutlineBoderBrush
        {
            get
            {
                // Other properties return this one, so editing this RGB value also changes the
                // not-started border and index, and the normal-mode ongoing and finished
                // backgrounds.
                return SystemParameters.HighContrast
                    ? SystemColors.ActiveBorderBrush
                    : new SolidColorBrush(Color.FromRgb(13, 206, 236));
            }
        }

        public static Brush NavigatorNodeFinishedOutlineBackground
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.HighlightBrush
                    : NavigatorNodeFinishedOutlineBoderBrush;
            }
        }

        public static Brush NavigatorNodeFinishedIndexForeground
        {
            get { return SystemParameters.HighContrast ? SystemColors.HighlightTextBrush : Brushes.White; }
        }

        public static Brush NavigatorNodeFinishedDescriptionForeground
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowTextBrush
                    : new SolidColorBrush(Color.FromRgb(5, 164, 254));
            }
        }

        #region CircleWaveView

        /// <summary>
        /// Gets the circle wave data brush.
        /// </summary>
        public static Brush CircleWave0DataBrush
        {
            get
            {
                // The five wave data brushes differ only in normal mode, where red and green rise
                // from wave 0 to wave 4 while blue stays 255. Under high contrast all five become
                // WindowBrush and cannot be told apart.
                return SystemParameters.HighContrast
                    ? SystemColors.WindowBrush
                    : new SolidColorBrush(Color.FromRgb(100, 175, 255));
            }
        }

        public static Brush CircleWave1DataBrush
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowBrush
                    : new SolidColorBrush(Color.FromRgb(125, 200, 255));
            }
        }

        public static Brush CircleWave2DataBrush
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowBrush
                    : new SolidColorBrush(Color.FromRgb(150, 225, 255));
            }
        }

        public static Brush CircleWave3DataBrush
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowBrush
                    : new SolidColorBrush(Color.FromRgb(175, 245, 255));
            }
        }

        public static Brush CircleWave4DataBrush
        {
            get
            {
                return SystemParameters.HighContrast
                    ? SystemColors.WindowBrush
                    : new SolidColorBrush(Color.FromRgb(210, 255, 255));
            }
        }

        /// <summary>
        /// Gets the circle wave line brush.
        /// </summary>
        /// <value>
        /// The circle wave line brush.
        /// </value>
        public static Brush CircleWaveLineBrush
        {
            get
            {
                // Under high contrast the line uses ControlLightLightBrush, a different system
                // color from the WindowBrush used to fill the waves.
                return SystemParameters.HighContrast ? SystemColors.ControlLightLightBrush : Brushes.WhiteSmoke;
            }
        }

        public static Brush ConnectLineBrush
        {
            get
            {
                // In normal mode this has the same RGB value as
                // NavigatorNodeOngoingOutlineBoderBrush, but under high contrast it takes
                // HighlightBrush instead of ActiveBorderBrush.
                return SystemParameters.HighContrast
                    ? SystemColors.HighlightBrush
                    : new SolidColorBrush(Color.FromRgb(10, 123, 163));
            }
        }

        public static Brush TargetDevicesButtonBackGround
        {
            get { return SystemColors.WindowTextBrush; }
        }

        #endregion

        #region ResourceKey

        /// <summary>
        /// These members return keys rather than brushes, so a view that resolves them as dynamic
        /// resources gets the brush from the current system colors and picks up later changes.
        /// </summary>
        public static ResourceKey NorvomexBorderBrushKey
        {
            get { return SystemColors.ActiveBorderBrushKey; }
        }

        public static ResourceKey NorvomexWindowBrushKey
        {
            get { return SystemColors.WindowBrushKey; }
        }

        /// <summary>
        /// This maps to the window text key, so it matches NorvomexWindowTextBrushKey rather than
        /// NorvomexControlTextBrush.
        /// </summary>
        public static ResourceKey NorvomexControlTextBrushKey
        {
            get { return SystemColors.WindowTextBrushKey; }
        }

        /// <summary>
        /// Gets the window text brush key.
        /// </summary>
        public static ResourceKey NorvomexWindowTextBrushKey
        {
            get { return SystemColors.WindowTextBrushKey; }
        }

        /// <summary>
        /// Gets the ListBox MouseOver film brush.
        /// change the highlight brush
        /// </summary>
        /// <value>
        /// The ListBox MouseOver film brush.
        /// </value>
        public static ResourceKey NorvomexListBoxMouseOverBrushKey
        {
            get
            {
                // The key is chosen when this getter runs, so a lookup made before a high-contrast
                // switch keeps the key for the old mode.
                return SystemParameters.HighContrast
                    ? SystemColors.ControlLightLightBrushKey
                    : SystemColors.GradientActiveCaptionBrushKey;
            }
        }

        /// <summary>
        /// Gets the ListBox MouseOver text brush.
        /// </summary>
        /// <value>
        /// The ListBox MouseOver text brush.
        /// </value>
        public static ResourceKey NorvomexListBoxMouseOverTextBrushKey
        {
            get
            {
                return SystemParameters.HighContrast ? SystemColors.ControlTextBrushKey : SystemColors.WindowTextBrushKey;
            }
        }
        #endregion
    }
}
