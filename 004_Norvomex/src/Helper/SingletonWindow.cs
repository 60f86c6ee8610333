/*
 * Keeps at most one live instance of a window type. The instance is created on first use and
 * forgotten when it closes, so the next use builds a fresh one; a closed WPF window can't be shown
 * again.
 */
using NLog;
using Norvomex.Foundation.Exceptions;
using System;
using System.Windows;
using System.Windows.Interop;

namespace Norvomex.Helper
{
    public class SingletonWindow<T> where T : Window, new()
    {
        T window;
        public T Window
        {
            get
            {
                if (window != null)
                {
                    return window;
                }
                window = new T();
                window.Closed += OnWindowClosed;
                return window;
            }
        }

        public void Show()
        {
            this.Window.Show();
        }

        /// <summary>
        /// Flashes the owner first, then shows the window modally over it; the call blocks until
        /// the window closes.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            WindowFlash flash = new WindowFlash(owner);
            flash.Flash();

            this.Window.Owner = owner;
            return this.Window.ShowDialog();
        }

        public void Close()
        {
            if (window != null)
            {
                window.Close();
            }
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            window = null;
        }
    }

}
