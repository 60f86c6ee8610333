/*
 * Opens a language list beside a settings button and writes the user's pick back into the settings
 * view model. LanguageBox keeps one static popup and list control, creates them on demand on the
 * UI thread, places the popup relative to the button, and nulls both when it closes. The list
 * control reads its SettingViewModel from DataContext on load and preselects the current language.
 * A new selection updates the view model and closes the parent popup, which in turn resets
 * LanguageBox's statics.
 */
using Norvomex.Model;
using Norvomex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.UIControl.UserControls
{
    public class LanguageBox
    {
        static Popup p;
        static LanguageUIControl luc;
        public static void ShowLanguageList(double btnWidth, double btnHeight, double btnFromScreenX, double btnFromScreenY)

        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    if (p == null)
                    {
                        p = new Popup();
                    }
                    if (luc == null)
                    {
                        luc = new LanguageUIControl();
                    }

                    // This is the assumed popup height used only for vertical placement.
                    double height = 400;
                    double offsetY = 0;
                    double offsetX = 0;
                    p.Child = luc;
                    p.Closed += (ss, ee) => 
                    { 
                        p = null;
                        luc = null;
                    };
                    // The list opens right of the button unless it would reach the screen edge.
                    // With a width of 1920, a button at x 1750 and width 40 gives 1990 ≥ 1920, so
                    // the offset becomes 1550.
                    if (btnFromScreenX + btnWidth + 200 >= SystemParameters.PrimaryScreenWidth)
                    {
                        offsetX = btnFromScreenX - 200;
                    }
                    else
                    {
                        offsetX = btnFromScreenX + btnWidth;
                    }

                    // A button near the top pins the popup to y 0.
                    if (btnFromScreenY + btnHeight + 120 < height)
                    {
                        offsetY = 0;
                    }
                    else if (btnFromScreenY + btnHeight + 120 >= SystemParameters.PrimaryScreenHeight)
                    {
                        // If the button is within 120 of the bottom, the popup's bottom aligns
                        // with the screen's bottom.
                        offsetY = SystemParameters.PrimaryScreenHeight - height;
                    }
                    else
                    {
                        // In between it opens above the button by 120 plus the button's height.
                        offsetY = btnFromScreenY - (120 + btnHeight);
                    }
                    p.VerticalOffset = offsetY;
                    p.HorizontalOffset = offsetX;
                    // StaysOpen false closes the list on an outside click, which fires Closed and
                    // clears the statics.
                    p.StaysOpen = false;
                    p.AllowsTransparency = true;
                    p.IsOpen = true;
                }
                catch
                {

                }
            });


        }
    }

    public partial class LanguageUIControl : UserControl
    {
        /// <summary>
        /// This is taken once from DataContext on first load; it stays null if DataContext is not a
        /// SettingViewModel.
        /// </summary>
        SettingViewModel settingViewModel;
        public LanguageUIControl()
        {
            InitializeComponent();
            this.Loaded += LanguageUIControl_Loaded;
            this.Unloaded += LanguageUIControl_Unloaded;
        }

        /// <summary>
        /// Detaching here keeps a later reload from subscribing twice.
        /// </summary>
        void LanguageUIControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lv.SelectionChanged -= lv_SelectionChanged;
        }

        /// <summary>
        /// The handler is attached only after the current language is preselected, so that
        /// programmatic selection cannot write back or close the popup.
        /// </summary>
        void LanguageUIControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (settingViewModel == null)
            {
                settingViewModel = this.DataContext as SettingViewModel;
            }

            if (settingViewModel != null)
            {

                lv.SelectedItem = settingViewModel.SelectedLanguageInfo;
                lv.ScrollIntoView(settingViewModel.SelectedLanguageInfo);
                lv.SelectionChanged += lv_SelectionChanged;
            }


        }

        /// <summary>
        /// This only runs when settingViewModel was found, because the handler is attached only
        /// then.
        /// </summary>
        void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LanguageInfoModel model = lv.SelectedItem as LanguageInfoModel;
            if (model != null)
            {
                settingViewModel.SelectedLanguageInfo = model;
                settingViewModel.SelectedLanguageDisplayName = model.DisplayName;

                // Closing through the parent works because the control is the popup's Child.
                Popup popup = this.Parent as Popup;
                if (popup != null)
                {
                    popup.IsOpen = false;
                }
            }

        }



    }
}
