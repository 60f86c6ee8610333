/*
 * Shows a connected device and, while ToShowAnimation is true, endlessly animates the margin of an
 * element named "transferringIndicator". The animation direction depends on Role. The storyboard
 * is built on the first toggle, cached in the Tag of the "connected" element, and reused after
 * that. Its end margin uses connectAnimationArea's height as it stands at build time and is not
 * recomputed when the size changes. All errors are swallowed.
 */
using Norvomex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// Interaction logic for ConnectedDeviceControl.xaml
    /// </summary>
    public partial class ConnectedDeviceControl : UserControl
    {
        /// <summary>
        /// Role decides which margin edge the indicator animation grows, but it is read only when
        /// the storyboard is first built.
        /// </summary>
        public static readonly DependencyProperty RoleProperty =
            DependencyProperty.Register(
                "Role", typeof(ShareRole), typeof(ConnectedDeviceControl), new PropertyMetadata(default(ShareRole)));

        public ConnectedDeviceControl()
        {
            this.InitializeComponent();
        }

        public ShareRole Role
        {
            get { return (ShareRole)GetValue(RoleProperty); }
            set { this.SetValue(RoleProperty, value); }
        }

        /// <summary>
        /// Every change of this value, in either direction, goes through _OnToShowAnimationChanged
        /// to start or stop the storyboard.
        /// </summary>
        public static readonly DependencyProperty ToShowAnimationProperty =
            DependencyProperty.Register(
                "ToShowAnimation",
                typeof(bool),
                typeof(ConnectedDeviceControl),
                new PropertyMetadata(false, _OnToShowAnimationChanged));

        public bool ToShowAnimation
        {
            get { return (bool)this.GetValue(ToShowAnimationProperty); }
            set { this.SetValue(ToShowAnimationProperty, value); }
        }

        private static void _OnToShowAnimationChanged(
                DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                // For any other object type, `as` yields null; the resulting exception is
                // swallowed inside _SetStoryboardSwitch.
                var connectedDeviceCtrl = obj as ConnectedDeviceControl;
                _SetStoryboardSwitch(connectedDeviceCtrl, (bool)args.NewValue);
            }
            catch
            {
            }
        }

        private static void _SetStoryboardSwitch(
                ConnectedDeviceControl connectedDeviceCtrl, bool toTrunOn)
        {
            try
            {
                // The Tag serves as a per-control storyboard cache. If creation returned null, Tag
                // stays null and creation is tried again on the next toggle.
                if (connectedDeviceCtrl.connected.Tag == null)
                {
                    connectedDeviceCtrl.connected.Tag = _CreateTransferringStoryboard(connectedDeviceCtrl);
                }

                var sb = connectedDeviceCtrl.connected.Tag as System.Windows.Media.Animation.Storyboard;
                if (sb != null)
                {
                    if (toTrunOn)
                    {
                        // Passing true makes the storyboard controllable. Stop needs that, and it
                        // must be given this same containing object. TargetName is looked up from
                        // this element's name scope.
                        sb.Begin(connectedDeviceCtrl.connected, true);
                    }
                    else
                    {
                        sb.Stop(connectedDeviceCtrl.connected);
                    }
                }
            }
            catch
            {
            }
        }

        private static System.Windows.Media.Animation.Storyboard _CreateTransferringStoryboard(
                ConnectedDeviceControl connectedDeviceCtrl)
        {
            System.Windows.Media.Animation.Storyboard sb = null;

            try
            {
                var thicknessAnimation = new System.Windows.Media.Animation.ThicknessAnimation();
                thicknessAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(5));
                thicknessAnimation.AutoReverse = false;
                // Linear over 5 seconds with no reverse: each cycle snaps back to margin 0 and
                // grows again, forever.
                thicknessAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

                System.Windows.Media.Animation.Storyboard.SetTargetName(thicknessAnimation, "transferringIndicator");
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(thicknessAnimation,
                    new PropertyPath(FrameworkElement.MarginProperty));
                thicknessAnimation.From = new Thickness(0);
                // With Sender and a height of 120, the bottom margin goes from 0 to 120; Receiver
                // grows the top margin instead. Before layout, ActualHeight is 0, so the margin
                // never moves.
                thicknessAnimation.To = _SetAnimiationToMargin(
                    connectedDeviceCtrl.Role, connectedDeviceCtrl.connectAnimationArea.ActualHeight);

                sb = new System.Windows.Media.Animation.Storyboard();
                sb.Children.Add(thicknessAnimation);
            }
            catch
            {
                sb = null;
            }
     
            return sb;
        }

        /// <summary>
        /// Any role other than Sender or Receiver returns null, which leaves the animation's To
        /// unset.
        /// </summary>
        private static Nullable<Thickness> _SetAnimiationToMargin(ShareRole role, double pathLength)
        {
            Nullable<Thickness> margin = null;

            try
            {
                switch(role)
                {
                    case ShareRole.Sender:
                        margin = new Thickness(0, 0, 0, pathLength);
                        break;

                    case ShareRole.Receiver:
                        margin = new Thickness(0, pathLength, 0, 0);
                        break;
                }
           }
            catch
            {
            }

            return margin;
        }
    }
}
