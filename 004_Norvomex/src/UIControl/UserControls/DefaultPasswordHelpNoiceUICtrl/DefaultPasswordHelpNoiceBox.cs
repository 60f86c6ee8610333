/*
 * Shows and hides one default-password help notice as a free-standing popup at the caller's
 * coordinates. Both static methods run on the UI thread through the dispatcher helper and share
 * the static popup and control. Show creates them when missing, and closing the popup nulls both,
 * so the next Show builds fresh ones.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.UIControl.UserControls.DefaultPasswordHelpNoiceUICtrl
{
    public class DefaultPasswordHelpNoiceBox
    {
        static Popup p;
        static DefaultPasswordHelpNoiceUIControl dphnuc;
        public static void ShowDefaultPasswordHelpNoice(double controlFromScreenX, double controlFromScreenY)

        {
            // CheckBeginInvokeOnUI runs the action at once when already on the UI thread and
            // queues it there otherwise, so callers may be on any thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Any exception while building or opening the popup is caught and discarded.
                try
                {
                    if (p == null)
                    {
                        p = new Popup();
                    }
                    if (dphnuc == null)
                    {
                        dphnuc = new DefaultPasswordHelpNoiceUIControl();
                    }

                    double offsetX = 0;
                    double offsetY = 0;
                    p.Child = dphnuc;
                    p.Closed += (ss, ee) =>
                    {
                        p = null;
                        dphnuc = null;
                    };
                    offsetX = controlFromScreenX;
                    offsetY = controlFromScreenY;
                    p.VerticalOffset = offsetY;
                    p.HorizontalOffset = offsetX;
                    // StaysOpen true keeps the notice up when the user clicks elsewhere, so only
                    // HideDefaultPasswordHelpNoice closes it.
                    p.StaysOpen = true;
                    p.AllowsTransparency = true;
                    p.IsOpen = true;
                }
                catch
                {

                }
            });
        }


        public static void HideDefaultPasswordHelpNoice()

        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // This does nothing if no notice was shown or it is already closed.
                if (p != null && p.IsOpen == true)
                {
                    p.IsOpen = false;
                }
            });
        }

    }
}
