/*
 * Lets XAML bind a command that reports the horizontal scroll state of an element's inner
 * ScrollViewer as ChevronVi values. Setting ScrollCommand only hooks Loaded. On Loaded, the viewer
 * is found as the Child of the element's first visual child when that child is a Decorator, and it
 * is stored in the static sv field, which every element using this property shares. If the viewer
 * is not there yet, a background worker repeats the lookup on the UI thread until it is.
 * AttachEvent then subscribes one ScrollChanged handler per element and keeps it in the private
 * ScrollHandler attached property so it can be removed later.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Threading;
using Norvomex.Foundation.Core;

namespace Norvomex.Extensions.CommandEx
{
    /// <summary>
    /// 列表命令扩展
    /// </summary>
    public class ListViewCommandEx
    {
        /// <summary>
        /// 滚动命令
        /// </summary>
        public static readonly DependencyProperty ScrollCommandProperty =
            DependencyProperty.RegisterAttached("ScrollCommand",
                                                typeof (ICommand),
                                                typeof (ListViewCommandEx),
                                                new PropertyMetadata(null, OnScrollCommandChanged));

        /// <summary>
        /// The scroll handler attached for an element.
        /// </summary>
        private static readonly DependencyProperty ScrollHandlerProperty =
            DependencyProperty.RegisterAttached("ScrollHandler",
                                                typeof (ScrollChangedEventHandler),
                                                typeof (ListViewCommandEx),
                                                new PropertyMetadata(null));

        /// <summary>
        /// The sv.
        /// </summary>
        private static ScrollViewer sv = null;

        /// <summary>
        /// 获取滚动命令
        /// </summary>
        public static ICommand GetScrollCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(ScrollCommandProperty);
        }

        /// <summary>
        /// 设置滚动命令
        /// </summary>
        public static void SetScrollCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ScrollCommandProperty, value);
        }

        /// <summary>
        /// When the Scroll Command change.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnScrollCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element != null)
            {
                // Removing before adding keeps a single Loaded subscription when the command
                // changes more than once. Nothing is wired until Loaded fires, so a new command
                // takes effect on the next load.
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
            }
        }

        /// <summary>
        /// The attach event.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        private static void AttachEvent(FrameworkElement d)
        {
            var command = GetScrollCommand(d);
            // A handler left by an earlier attach is taken off the viewer now held in sv and
            // cleared, so repeated loads do not stack handlers.
            var oldHandler = (ScrollChangedEventHandler) d.GetValue(ScrollHandlerProperty);
            if (oldHandler != null)
            {
                sv.ScrollChanged -= oldHandler;
                d.ClearValue(ScrollHandlerProperty);
            }
            // With a null command, only the removal above takes place.
            if (command != null)
            {
                ScrollChangedEventHandler handler = (s, a) =>
                {
                                        // No horizontal overflow: one HiddenAll is sent and the
                                        // other cases are skipped.
                                        if (sv.ScrollableWidth <= 0)
                                        {
                                            command.Execute(ChevronVi.HiddenAll);
                                            return;
                                        }
                                        // An offset strictly between both ends gives VisibleAll,
                                        // e.g. offset 50 with ScrollableWidth 200.
                                        if (sv.HorizontalOffset > 0 &&
                                            sv.HorizontalOffset < sv.ScrollableWidth)
                                        {
                                            command.Execute(ChevronVi.VisibleAll);
                                            return;
                                        }

                                        // At the right end, e.g. offset 200 of 200, two commands
                                        // run: VisibleLeft, then HiddenRight.
                                        if (sv.HorizontalOffset == sv.ScrollableWidth)
                                        {
                                            command.Execute(ChevronVi.VisibleLeft);
                                            command.Execute(ChevronVi.HiddenRight);
                                            return;
                                        }

                                        // The remaining case is offset 0, the left end, which
                                        // sends VisibleRight and then HiddenLeft.
                                        command.Execute(ChevronVi.VisibleRight);
                                        command.Execute(ChevronVi.HiddenLeft);
                };
                // Stored per element so the next AttachEvent call can unsubscribe exactly this
                // delegate.
                d.SetValue(ScrollHandlerProperty, handler);
                sv.ScrollChanged += handler;
            }
        }

        /// <summary>
        /// The element_loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            var RootPanel = sender as FrameworkElement;
            Decorator border = null;
            try
            {
                // Expects the template to begin with a Decorator whose Child is the ScrollViewer.
                // Exceptions from the tree walk are ignored, and when no Decorator is found, sv
                // keeps whatever viewer an earlier element stored.
                border = VisualTreeHelper.GetChild(RootPanel, 0) as Decorator;
                if (border != null)
                {
                    sv = border.Child as ScrollViewer;
                }
            }
            catch
            {
            }
            // Serves only as a retry loop for when the template has not yet produced the viewer.
            var worker = new BackgroundWorker {WorkerSupportsCancellation = true};
            // DoWork only posts the lookup to the UI dispatcher, so the worker can complete before
            // that lookup runs. RunWorkerCompleted then finds sv still null and starts another
            // round.
            worker.DoWork += (sw, args) =>
                             DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                   {
                                                                       try
                                                                       {
                                                                           border =
                                                                               VisualTreeHelper.GetChild(RootPanel, 0)
                                                                                 as Decorator;
                                                                           if (border != null)
                                                                           {
                                                                               sv = border.Child as ScrollViewer;
                                                                           }
                                                                       }
                                                                       catch
                                                                       {
                                                                       }
                                                                   });
            worker.RunWorkerCompleted += (ss, ee) =>
                                         {
                                             worker.CancelAsync();
                                             // Completion runs on the thread that started the
                                             // worker, here the UI thread, so AttachEvent touches
                                             // the viewer on that thread. Restarting works because
                                             // the worker is no longer busy at this point.
                                             if (sv != null)
                                             {
                                                 AttachEvent(RootPanel);
                                             }
                                             else
                                             {
                                                 worker.RunWorkerAsync();
                                             }
                                         };
            // An sv already set, possibly by another element's load, is used at once.
            if (sv == null)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                AttachEvent(RootPanel);
            }
        }
    }
}
