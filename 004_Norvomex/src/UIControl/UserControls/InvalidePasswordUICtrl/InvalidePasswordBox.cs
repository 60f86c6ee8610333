/*
 * Shows and hides an invalid-password notice in a popup placed at the given coordinates. Both
 * methods are dispatched onto the UI thread and work on the same static popup and control. Show
 * creates them when needed, and the popup's Closed handler resets both to null so a later Show
 * starts fresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.UIControl.UserControls.InvalidePasswordUICtrl
{
    public class InvalidePasswordBox
    {
        static Popup p;
        static InvalidePasswordUIControl ipuc;
        public static void ShowInvalidePassword(double controlFromScreenX, double controlFromScreenY)

        {
            // The work is marshalled to the UI thread, either run inline or queued, because Popup
            // must be touched there.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Failures while creating or opening the popup are swallowed silently.
                try
                {
                    if (p == null)
                    {
                        p = new Popup();
                    }
                    if (ipuc == null)
                    {
                        ipuc = new InvalidePasswordUIControl();
                    }

                    double offsetX = 0;
                    double offsetY = 0;
                    p.Child = ipuc;
                    p.Closed += (ss, ee) =>
                    {
                        p = null;
                        ipuc = null;
                    };
                    offsetX = controlFromScreenX;
                    offsetY = controlFromScreenY;
                    p.VerticalOffset = offsetY;
                    p.HorizontalOffset = offsetX;
                    // The notice ignores outside clicks and stays until HideInvalidePassword runs.
                    p.StaysOpen = true;
                    p.AllowsTransparency = true;
                    p.IsOpen = true;
                }
                catch
                {

                }
            });
        }


        public static void HideInvalidePassword()

        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // This is skipped when no popup exists or it is already closed.
                if (p != null && p.IsOpen == true)
                {
                    p.IsOpen = false;
                }
            });
        }

    }
}
