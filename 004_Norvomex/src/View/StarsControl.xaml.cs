namespace Norvomex.View
{
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// StarsControl.xaml 的交互逻辑
    /// </summary>
    public partial class StarsControl : UserControl
    {
        /// <summary>
        /// The index property
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(StarsControl));


        /// <summary>
        /// Initializes a new instance of the <see cref="StarsControl" /> class.
        /// </summary>
        public StarsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index
        {
            get { return (int)GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
        }

        /// <summary>
        /// Called when [unchecked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
            {
                return;
            }
            // WPF toggles a checked star to false and a null star also to false, so forcing it
            // back keeps the clicked star checked; Unchecked is raised during the toggle, before
            // OnCheckClick.
            checkBox.IsChecked = true;
            e.Handled = true;
        }

        /// <summary>
        /// Called when [check click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnCheckClick(object sender, RoutedEventArgs e)
        {
            Index = int.Parse(((CheckBox)sender).Tag.ToString());
            // Stars above Index get null, not false, so no Unchecked is raised and OnUnchecked
            // does not re-check them. Example: clicking star 3 gives Index 3, L1–L3 checked and
            // L4–L5 null.
            L1.IsChecked = int.Parse(L1.Tag.ToString()) <= Index ? true : (bool?)null;
            L2.IsChecked = int.Parse(L2.Tag.ToString()) <= Index ? true : (bool?)null;
            L3.IsChecked = int.Parse(L3.Tag.ToString()) <= Index ? true : (bool?)null;
            L4.IsChecked = int.Parse(L4.Tag.ToString()) <= Index ? true : (bool?)null;
            L5.IsChecked = int.Parse(L5.Tag.ToString()) <= Index ? true : (bool?)null;
        }
    }
}
