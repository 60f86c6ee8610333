using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// Represents a control that indicates that a long-running operation is underway.
    /// </summary>
    public class ProgressRing : Control
    {
        /// <summary>
        /// Follows ActualWidth through SizeChanged. Each change recomputes the diameter, offset and
        /// max side length from that one width.
        /// </summary>
        public static readonly DependencyProperty BindableWidthProperty =
            DependencyProperty.Register(
                "BindableWidth",
                typeof(double),
                typeof(ProgressRing),
                new PropertyMetadata(
                    (double)0,
                    BindableWidthCallback));

        /// <summary>
        /// Bindings to IsActive are two-way unless a mode is set.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(
                "IsActive",
                typeof(bool),
                typeof(ProgressRing),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    IsActiveChanged));
        public static readonly DependencyProperty MaxSideLengthProperty =
            DependencyProperty.Register("MaxSideLength", typeof(double), typeof(ProgressRing), new PropertyMetadata((double)0));

        public static readonly DependencyProperty EllipseDiameterProperty =
            DependencyProperty.Register("EllipseDiameter", typeof(double), typeof(ProgressRing), new PropertyMetadata((double)0));

        public static readonly DependencyProperty EllipseOffsetProperty =
            DependencyProperty.Register("EllipseOffset", typeof(Thickness), typeof(ProgressRing), new PropertyMetadata(new Thickness()));

        public static readonly RoutedEvent ActiveRoutedEvent = EventManager.RegisterRoutedEvent(
            "Active", RoutingStrategy.Bubble, typeof(EventHandler<ActiveRoutedEventArgs>), typeof(ProgressRing));
        public static readonly RoutedEvent InactiveRoutedEvent = EventManager.RegisterRoutedEvent(
            "Inactive", RoutingStrategy.Bubble, typeof(EventHandler<InactiveRoutedEventArgs>), typeof(ProgressRing));

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ProgressRing),
                new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        /// <summary>
        /// Stays non-null until the template is applied. Width changes that arrive earlier are
        /// queued here, and after that it is null and they run at once.
        /// </summary>
        private List<Action> _deferredActions = new List<Action>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressRing" /> class.
        /// </summary>
        public ProgressRing()
        {
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Gets the MaxSideLength property. 
        /// </summary>
        public double MaxSideLength
        {
            get { return (double)GetValue(MaxSideLengthProperty); }
            private set { SetValue(MaxSideLengthProperty, value); }
        }

        /// <summary>
        /// Gets the EllipseDiameter property. 
        /// </summary>
        public double EllipseDiameter
        {
            get { return (double)GetValue(EllipseDiameterProperty); }
            private set { SetValue(EllipseDiameterProperty, value); }
        }

        /// <summary>
        /// Gets the EllipseOffset property. 
        /// </summary>
        public Thickness EllipseOffset
        {
            get { return (Thickness)GetValue(EllipseOffsetProperty); }
            private set { SetValue(EllipseOffsetProperty, value); }
        }

        /// <summary>
        /// Gets the BindableWidth property. 
        /// This dependency property 
        /// indicates the Width of Ring
        /// </summary>
        public double BindableWidth
        {
            get { return (double)GetValue(BindableWidthProperty); }
            private set { SetValue(BindableWidthProperty, value); }
        }

        /// <summary>
        /// All three derived values come from the same new width. The lambda captures the event
        /// args, so a queued action applies the width it was raised with.
        /// </summary>
        private static void BindableWidthCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var progressRing = dependencyObject as ProgressRing;
            if (progressRing == null)
                return;
            Action action = () =>
            {
                progressRing.SetEllipseDiameter((double)dependencyPropertyChangedEventArgs.NewValue);
                progressRing.SetEllipseOffset((double)dependencyPropertyChangedEventArgs.NewValue);
                progressRing.SetMaxSideLength((double)dependencyPropertyChangedEventArgs.NewValue);
            };
            if (progressRing._deferredActions != null)
                progressRing._deferredActions.Add(action);
            else
                action();
        }


        private void SetMaxSideLength(double width)
        {
            // Width is clamped to at least 20, e.g. 12 gives 20 and 150 gives 150.
            MaxSideLength = width <= 20 ? 20 : width;
        }

        /// <summary>
        /// Diameter is 2 up to a width of 20, otherwise a tenth of the width plus 2. For example,
        /// 100 gives 12.
        /// </summary>
        private void SetEllipseDiameter(double width)
        {
            if (width <= 20)
            {
                EllipseDiameter = 2;
            }
            else
            {
                EllipseDiameter = (width * 0.1) + 2;
            }
        }

        /// <summary>
        /// Only the top margin is set: 4 up to a width of 20, otherwise 0.4 × width + 4. For
        /// example, 100 gives 44.
        /// </summary>
        private void SetEllipseOffset(double width)
        {
            if (width <= 20)
            {
                EllipseOffset = new Thickness(0, 4, 0, 0);
            }
            else
            {
                EllipseOffset = new Thickness(0, (width * 0.4) + 4, 0, 0);
            }
        }


        /// <summary>
        /// By the time SizeChanged fires, ActualWidth already holds the new width.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            BindableWidth = ActualWidth;
        }

        /// <summary>
        /// Gets or sets a value indicating whether ring is animating.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Invoked when the value of the <see cref="IsActiveProperty" /> changes.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void IsActiveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var progressRing = dependencyObject as ProgressRing;
            if (progressRing == null)
                return;
            progressRing.UpdateActiveState();
        }



        private void UpdateActiveState()
        {
            if (IsActive)
                OnActive();
            else
                OnInactive();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Raises Active or Inactive on every template apply, even when IsActive has not
            // changed, so handlers also get an Inactive at first apply.
            UpdateActiveState();
            base.OnApplyTemplate();
            if (_deferredActions != null)
            {
                // Queued widths run in arrival order, so the last one sets the final sizes.
                foreach (var action in _deferredActions)
                {
                    action();
                }
            }
            // From now on BindableWidthCallback applies changes at once instead of queueing them.
            _deferredActions = null;
        }

        /// <summary>
        /// Occurs when <see cref="IsActive">IsActive</see> property becomes <value>true</value>.
        /// </summary>
        public event RoutedEventHandler Active
        {
            add { AddHandler(ActiveRoutedEvent, value); }
            remove { RemoveHandler(ActiveRoutedEvent, value); }
        }

        /// <summary>
        /// Called when <see cref="IsActive"/> property becomes <value>true</value>.
        /// </summary>
        protected virtual void OnActive()
        {
            RaiseEvent(new ActiveRoutedEventArgs(ActiveRoutedEvent, this));
        }

        /// <summary>
        /// Occurs when <see cref="IsActive">IsActive</see> property becomes <value>false</value>.
        /// </summary>
        public event RoutedEventHandler Inactive
        {
            add { AddHandler(InactiveRoutedEvent, value); }
            remove { RemoveHandler(InactiveRoutedEvent, value); }
        }

        /// <summary>
        /// Called when <see cref="IsActive"/> property becomes <value>false</value>.
        /// </summary>
        protected virtual void OnInactive()
        {
            RaiseEvent(new InactiveRoutedEventArgs(InactiveRoutedEvent, this));
        }
    }

    /// <summary>
    /// <see cref="ProgressRing.ActiveRoutedEvent"/> event data.
    /// </summary>
    public class ActiveRoutedEventArgs : RoutedEventArgs
    {
        public ActiveRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        { }
    }
    public class InactiveRoutedEventArgs : RoutedEventArgs
    {
        public InactiveRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        { }
    }

    /// <summary>
    /// Applies the same minimum of 20 as SetMaxSideLength. Anything that is not a double gives
    /// null.
    /// </summary>
    internal class WidthToMaxSideLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                var val = (double)value;
                return val <= 20 ? 20 : val;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws.
            throw new NotSupportedException();
        }
    }
}
