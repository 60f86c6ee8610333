/*
 * Shows and hides a user-name caution popup at the caller's coordinates. Both methods run on the
 * UI thread via the dispatcher helper and share a static popup and control. Show creates whichever
 * is missing, and the popup's Closed handler clears both so the next Show rebuilds them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.UIControl.UserControls.UserNameCautionUICtrl
{
    public class UserNameCautionBox
    {
        static Popup p;
        static UserNameCautionUIControl ucuc;
        public static void ShowUserNameCaution(double controlFromScreenX, double controlFromScreenY)

        {
            // The action runs immediately on the UI thread, or is queued there from other threads.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Exceptions from building or opening the caution are caught and ignored.
                try
                {
                    if (p == null)
                    {
                        p = new Popup();
                    }
                    if (ucuc == null)
                    {
                        ucuc = new UserNameCautionUIControl();
                    }

                    double offsetX = 0;
                    double offsetY = 0;
                    p.Child = ucuc;
                    p.Closed += (ss, ee) =>
                    {
                        p = null;
                        ucuc = null;
                    };
                    offsetX = controlFromScreenX;
                    offsetY = controlFromScreenY;
                    p.VerticalOffset = offsetY;
                    p.HorizontalOffset = offsetX;
                    // Outside clicks leave the caution open until HideUserNameCaution closes it.
                    p.StaysOpen = true;
                    p.AllowsTransparency = true;
                    p.IsOpen = true;
                }
                catch
                {

                }
            });
        }


        public static void HideUserNameCaution()

        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // This does nothing when there is no popup or it is already closed.
                if (p != null && p.IsOpen == true)
                {
                    p.IsOpen = false;
                }
            });
        }

    }
}
