using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// A modal question with OK and Cancel: <c>ShowDialog()</c> returns true for OK, false otherwise.
    /// </summary>
    public class MessageWindowsOKCancel : DialogWindow
    {
        /// <summary>
        /// Asks whether to disconnect and close.
        /// </summary>
        public MessageWindowsOKCancel()
            : this(Text.Dialog.ExitPrompt)
        {
        }

        /// <param name="text">The question.</param>
        public MessageWindowsOKCancel(string text)
        {
            var okButton = new Button { Content = "OK", MinWidth = 80, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += (sender, e) => DialogResult = true;
            var cancelButton = new Button { Content = "Cancel", MinWidth = 80, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(0, 0, 0, 16) });
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
