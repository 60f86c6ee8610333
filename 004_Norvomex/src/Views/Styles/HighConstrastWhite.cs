/*
 * Holds one shared DependencyObject with two bindable flags: whether the active high-contrast
 * theme has a white window background, and whether the language is English. The first access to
 * Instance creates the object and subscribes to system preference changes. After that, each
 * accessibility change reruns ApplyCurrentTheme. The language flag changes only through
 * SetEnglishLanguageFlag.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace Norvomex.Views.Styles
{
    public class HighConstrastWhite : DependencyObject
    {
        private static HighConstrastWhite _instance;
        public static readonly DependencyProperty IsHighContrastWhiteProperty =
            DependencyProperty.Register("IsHighContrastWhite", typeof(bool), typeof(HighConstrastWhite),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsEnglishLanguageProperty =
            DependencyProperty.Register("IsEnglishLanguage", typeof(bool), typeof(HighConstrastWhite),
                new PropertyMetadata(false));

        /// <summary>
        /// The constructor does not call ApplyCurrentTheme, so IsHighContrastWhite stays at its
        /// false default until a caller runs it or an accessibility preference changes.
        /// </summary>
        private HighConstrastWhite()
        {
            // we need to listen for any changes to the system settings that might affect us
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // we only update the theme when accessibility options are changed
            if (e.Category == UserPreferenceCategory.Accessibility)
            {
                ApplyCurrentTheme();
            }
        }

        public static HighConstrastWhite Instance
        {
            // The first read creates the instance and its event subscription; every later read
            // returns that same object.
            get { return _instance ?? (_instance = new HighConstrastWhite()); }
        }

        public void ApplyCurrentTheme()
        {
            // When high contrast is off, IsHighContrastWhite is set to false.
            if (SystemParameters.HighContrast)
            {
                // Detect whether the high contrast theme has a white window background
                SolidColorBrush highContrastBackgroundBrush = SystemColors.WindowBrush;
                // Only an exact 255,255,255 WindowBrush counts, so a near-white background such as
                // 254,255,255 sets the flag to false.
                if (highContrastBackgroundBrush.Color.R == 255 && highContrastBackgroundBrush.Color.G == 255 &&
                    highContrastBackgroundBrush.Color.B == 255)
                {
                    Instance.IsHighContrastWhite = true;
                }
                else
                {
                    Instance.IsHighContrastWhite = false;
                }
            }
            else
            {
                Instance.IsHighContrastWhite = false;
            }
        }

        public void SetEnglishLanguageFlag(bool val)
        {
            IsEnglishLanguage = val;
        }

        /// <summary>
        /// Both flags are dependency properties with private setters, so XAML can bind to them and
        /// get change notifications while only this class writes them.
        /// </summary>
        public bool IsHighContrastWhite
        {
            get { return (bool)GetValue(IsHighContrastWhiteProperty); }
            private set { SetValue(IsHighContrastWhiteProperty, value); }
        }

        public bool IsEnglishLanguage
        {
            get { return (bool)GetValue(IsEnglishLanguageProperty); }
            private set { SetValue(IsEnglishLanguageProperty, value); }
        }
    }
}
