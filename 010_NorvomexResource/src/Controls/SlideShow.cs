using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// Shows its items one at a time, with previous and next buttons and the arrow keys. Its
    /// template is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_PreviousButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(Button))]
    public class SlideShow : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(SlideShow),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged, CoerceSelectedIndex));

        private static readonly DependencyPropertyKey CurrentItemPropertyKey = DependencyProperty.RegisterReadOnly(
            "CurrentItem", typeof(object), typeof(SlideShow), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentItemProperty = CurrentItemPropertyKey.DependencyProperty;

        static SlideShow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlideShow), new FrameworkPropertyMetadata(typeof(SlideShow)));
            FocusableProperty.OverrideMetadata(typeof(SlideShow), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// The index of the item shown.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// The item shown, or null when there are no items.
        /// </summary>
        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var previousButton = GetTemplateChild("PART_PreviousButton") as Button;
            if (previousButton != null)
            {
                previousButton.Click += (sender, e) => SelectedIndex--;
            }
            var nextButton = GetTemplateChild("PART_NextButton") as Button;
            if (nextButton != null)
            {
                nextButton.Click += (sender, e) => SelectedIndex++;
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            CoerceValue(SelectedIndexProperty);
            _UpdateCurrentItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                SelectedIndex += e.Key == Key.Left ? -1 : 1;
                e.Handled = true;
            }
        }

        private static object CoerceSelectedIndex(DependencyObject d, object value)
        {
            int count = ((SlideShow)d).Items.Count;
            int index = (int)value;
            return count == 0 ? 0 : (index < 0 ? 0 : (index >= count ? count - 1 : index));
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SlideShow)d)._UpdateCurrentItem();
        }

        private void _UpdateCurrentItem()
        {
            SetValue(CurrentItemPropertyKey, Items.Count == 0 ? null : Items[SelectedIndex]);
        }
    }
}
