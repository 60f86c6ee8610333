namespace Norvomex.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Norvomex.Model;
    
    /// <summary>
    /// WlanItem.xaml 的交互逻辑
    /// </summary>
    public partial class WlanItem : UserControl
    {
        /// <summary>
        /// The connect command property
        /// </summary>
        public static readonly DependencyProperty ConnectCommandProperty = 
            DependencyProperty.Register(
                "ConnectCommand",
                typeof(ICommand),
                typeof(WlanItem));

        /// <summary>
        /// The disconnect command property
        /// </summary>
        public static readonly DependencyProperty DisconnectCommandProperty =
            DependencyProperty.Register(
                "DisconnectCommand",
                typeof(ICommand),
                typeof(WlanItem));

        /// <summary>
        /// The is selected property
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(WlanItem),
                new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));


        /// <summary>
        /// Initializes a new instance of the <see cref="WlanItem" /> class.
        /// </summary>
        public WlanItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        private Network ViewModel
        {
            // Null when the DataContext is not a Network.
            get { return this.DataContext as Network; }
        }

        /// <summary>
        /// Gets or sets the connect command.
        /// </summary>
        /// <value>
        /// The connect command.
        /// </value>
        public ICommand ConnectCommand
        {
            get { return (ICommand)GetValue(ConnectCommandProperty); }
            set { SetValue(ConnectCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the disconnect command.
        /// </summary>
        /// <value>
        /// The disconnect command.
        /// </value>
        public ICommand DisconnectCommand
        {
            get { return (ICommand)GetValue(DisconnectCommandProperty); }
            set { SetValue(DisconnectCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Called when [is selected property changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = d as WlanItem;

            // Only becoming selected has an effect; deselecting leaves the password box as it is.
            if (source.IsSelected)
            {
                // A secured network starts with an empty box for the user to type into, while an
                // unsecured one gets a fixed value, so its box is never empty.
                if (source.ViewModel.SourceNetwork.IsSecured)
                {
                    source.PasswordBox.Password = string.Empty;
                }
                else
                {
                    source.PasswordBox.Password = "12345678";
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Join control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Join_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
