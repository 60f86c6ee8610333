/*
 * Interactivity trigger that runs its actions when a chosen WPF routed event reaches the host
 * element. It can be attached either directly to a FrameworkElement or through a Behavior.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Norvomex.Helper
{
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;

        public RoutedEvent RoutedEvent
        {
            get
            {
                return _routedEvent;
            }
            set
            {
                _routedEvent = value;
            }
        }

        /// <summary>
        /// When the trigger sits on a Behavior, the Behavior's own associated object is used as the
        /// host. Any host that doesn't resolve to a FrameworkElement throws.
        /// </summary>
        protected override void OnAttached()
        {
            //get the hosting object
            Behavior behavior = AssociatedObject as Behavior;
            FrameworkElement fe = AssociatedObject as FrameworkElement;

            if (behavior != null)
                fe = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;

            if (fe == null)
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");

            // RoutedEvent must be set before attachment, because a later assignment subscribes
            // nothing.
            if (RoutedEvent != null)
                fe.AddHandler(RoutedEvent, new RoutedEventHandler(this.OnRoutedEvent));
        }

        //beacuse its too generic, we don't want to provide all the trigger conditions here
        private void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            //something happned , fire the bubbled trigger action
            this.OnEvent(args);
        }

        protected override string GetEventName()
        {
            return RoutedEvent.Name;
        }
    }
}
