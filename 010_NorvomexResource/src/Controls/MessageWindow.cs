using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// A message with an OK button that can close itself after a number of seconds.
    /// </summary>
    public class MessageWindow : DialogWindow
    {
        private readonly DispatcherTimer _AutoCloseTimer;

        /// <param name="text">The message.</param>
        /// <param name="autoCloseSeconds">Seconds until the window closes by itself; -1 (or any value below 1) keeps it open.</param>
        public MessageWindow(string text, int autoCloseSeconds)
        {
            var okButton = new Button { Content = "OK", MinWidth = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            okButton.Click += (sender, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(0, 0, 0, 16) });
            panel.Children.Add(okButton);
            Content = panel;

            if (autoCloseSeconds > 0)
            {
                _AutoCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(autoCloseSeconds) };
                _AutoCloseTimer.Tick += (sender, e) => Close();
                Loaded += (sender, e) => _AutoCloseTimer.Start();
                Closed += (sender, e) => _AutoCloseTimer.Stop();
            }
        }
    }
}
