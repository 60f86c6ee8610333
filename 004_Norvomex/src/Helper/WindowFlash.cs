using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Norvomex.Helper
{
    /// <summary>
    /// 闪烁窗体辅助类
    /// </summary>
    public class WindowFlash
    {
        /// <summary>
        /// FlashWindow
        /// </summary>
        /// <param name="hWnd">窗体句柄</param>
        /// <param name="bInvert">是否反色</param>
        /// <returns>是否成功</returns>
        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="window">窗体对象</param>
        public WindowFlash(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(@"window");
            }
            Window = window;
            // Seeds IsActive from the window's current state, because Activated and Deactivated
            // only fire on later changes.
            Refresh(this, EventArgs.Empty);
            // Both events go to the same handler, so IsActive always follows Window.IsActive once
            // the window gains or loses focus.
            Window.Activated += Refresh;
            Window.Deactivated += Refresh;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="args">参数</param>
        private void Refresh(object sender, EventArgs args)
        {
            IsActive = Window.IsActive;
        }

        /// <summary>
        /// 获取
        /// </summary>
        public Window Window { get; private set; }

        /// <summary>
        /// 获取窗体是否活跃
        /// </summary>
        private bool IsActive { get; set; }

        /// <summary>
        /// 获取当前平台是否支持闪烁
        /// </summary>
        /// <value><c>true</c> if this instance is support; otherwise, <c>false</c>.</value>
        private static bool IsSupport
        {
            get
            {
                // Only Windows NT version 6.1 or later counts as supported; on any other platform
                // Flash returns without doing anything.
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                       Environment.OSVersion.Version.CompareTo(new Version(6, 1)) >= 0;
            }
        }

        /// <summary>
        /// 闪烁
        /// </summary>
        public void Flash()
        {
            if (!IsSupport)
            {
                return;
            }
            // The handle is read here on the calling thread, because the pool thread below must
            // not touch the WPF Window.
            var wih = new WindowInteropHelper(Window);
            var handle = wih.Handle;
            // The loop runs on the thread pool so the two-second sleeps never block the caller.
            ThreadPool.QueueUserWorkItem(delegate
                                         {
                                             // At most two flashes, two seconds apart. The loop
                                             // stops early once the window becomes active.
                                             for (var i = 0;
                                                  i < 2 && !IsActive;
                                                  i++)
                                             {
                                                 FlashWindow(handle, true);
                                                 Thread.Sleep(2000);
                                             }
                                         });
        }
    }
}
