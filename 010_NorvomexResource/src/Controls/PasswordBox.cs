using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// A password entry whose <see cref="Password"/> and <see cref="Text"/> can be bound (they
    /// always hold the same value). It shows the characters while <see cref="ShowPassword"/> is
    /// true. A binding on Password or Text with validation rules and NotifyOnValidationError
    /// raises Validation.Error on this control. Its template is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_PasswordBox", Type = typeof(System.Windows.Controls.PasswordBox))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(PasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged) { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(PasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged) { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty ShowPasswordProperty = DependencyProperty.Register(
            "ShowPassword", typeof(bool), typeof(PasswordBox), new PropertyMetadata(false));

        private System.Windows.Controls.PasswordBox _PasswordBox;
        private TextBox _TextBox;

        static PasswordBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordBox), new FrameworkPropertyMetadata(typeof(PasswordBox)));
        }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// The password as plain text (the same value as <see cref="Password"/>).
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Whether the characters are shown instead of masked.
        /// </summary>
        public bool ShowPassword
        {
            get { return (bool)GetValue(ShowPasswordProperty); }
            set { SetValue(ShowPasswordProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_PasswordBox != null)
            {
                _PasswordBox.PasswordChanged -= OnInnerPasswordChanged;
            }
            if (_TextBox != null)
            {
                _TextBox.TextChanged -= OnInnerTextChanged;
            }
            base.OnApplyTemplate();

            _PasswordBox = GetTemplateChild("PART_PasswordBox") as System.Windows.Controls.PasswordBox;
            _TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            _UpdateInnerBoxes();
            if (_PasswordBox != null)
            {
                _PasswordBox.PasswordChanged += OnInnerPasswordChanged;
            }
            if (_TextBox != null)
            {
                _TextBox.TextChanged += OnInnerTextChanged;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus on the control itself goes on to the box that is shown.
            if (e.NewFocus == this)
            {
                Control inner = ShowPassword ? (Control)_TextBox : _PasswordBox;
                if (inner != null)
                {
                    inner.Focus();
                }
            }
        }

        // The two values and the inner boxes follow each other through SetCurrentValue, which
        // keeps the callers' bindings on Password and Text in place.
        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            box.SetCurrentValue(TextProperty, e.NewValue);
            box._UpdateInnerBoxes();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            box.SetCurrentValue(PasswordProperty, e.NewValue);
            box._UpdateInnerBoxes();
        }

        private void OnInnerPasswordChanged(object sender, RoutedEventArgs e)
        {
            SetCurrentValue(PasswordProperty, _PasswordBox.Password);
        }

        private void OnInnerTextChanged(object sender, TextChangedEventArgs e)
        {
            SetCurrentValue(TextProperty, _TextBox.Text);
        }

        private void _UpdateInnerBoxes()
        {
            string value = Password ?? string.Empty;
            if (_PasswordBox != null && _PasswordBox.Password != value)
            {
                _PasswordBox.Password = value;
            }
            if (_TextBox != null && _TextBox.Text != value)
            {
                _TextBox.Text = value;
            }
        }
    }
}
