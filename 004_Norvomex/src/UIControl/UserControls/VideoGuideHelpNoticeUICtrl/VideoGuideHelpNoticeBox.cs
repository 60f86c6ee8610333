/*
 * Shows and hides a video-guide help notice as a popup at the coordinates the caller passes. Both
 * methods dispatch their work to the UI thread and share a static popup and control. Show creates
 * any that is missing, and when the popup closes its handler nulls both, so a later Show begins
 * with new instances.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.UIControl.UserControls.VideoGuideHelpNoticeUICtrl
{
    public class VideoGuideHelpNoticeBox
    {
        static Popup p;
        static VideoGuideHelpNoticeUIControl vghnuc;
        public static void ShowVideoGuideHelpNotice(double controlFromScreenX, double controlFromScreenY)

        {
            // Popup must be used on the UI thread, so the work runs there inline or is queued.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Any error while building or opening the notice is caught and dropped.
                try
                {
                    if (p == null)
                    {
                        p = new Popup();
                    }
                    if (vghnuc == null)
                    {
                        vghnuc = new VideoGuideHelpNoticeUIControl();
                    }

                    double offsetX = 0;
                    double offsetY = 0;
                    p.Child = vghnuc;
                    p.Closed += (ss, ee) =>
                    {
                        p = null;
                        vghnuc = null;
                    };
                    offsetX = controlFromScreenX;
                    offsetY = controlFromScreenY;
                    p.VerticalOffset = offsetY;
                    p.HorizontalOffset = offsetX;
                    // The notice survives outside clicks and closes only through
                    // HideVideoGuideHelpNotice.
                    p.StaysOpen = true;
                    p.AllowsTransparency = true;
                    p.IsOpen = true;
                }
                catch
                {

                }
            });


        }


        public static void HideVideoGuideHelpNotice()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // This is skipped when no notice exists or it is already closed.
                if (p != null && p.IsOpen == true)
                {
                    p.IsOpen = false;
                }
            });
        }

    }
}
