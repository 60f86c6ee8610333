using System;
using System.Threading;
using NLog;
using Norvomex.Foundation.Channels.UnsecureProtocol;

namespace Norvomex.Foundation.PlusFeatures
{
    /// <summary>
    /// Remote control of a PowerPoint slide show from the phone: each command becomes a key press
    /// sent to the PowerPoint window.
    /// </summary>
    internal static class PPTHandler
    {
        private const string PowerPointWindowClass = "PPTFrameClass";
        private const string SlideShowWindowClass = "screenClass";
        private const uint KeyUp = 0x0002;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal static void OnCommand(Command command)
        {
            ControlKeyFlag key;
            switch (command)
            {
                case Command.PLAY:
                    key = ControlKeyFlag.F5;
                    break;
                case Command.NEXT:
                    key = ControlKeyFlag.Right;
                    break;
                case Command.PREVIOUS:
                    key = ControlKeyFlag.Left;
                    break;
                case Command.ESCAPE:
                    key = ControlKeyFlag.Esc;
                    break;
                default:
                    Logger.Warn("OnCommand: No key for command {0}.", command);
                    return;
            }

            try
            {
                // The running show has its own window; before it starts, the editor window gets F5.
                IntPtr window = Win32APIHelper.FindWindow(SlideShowWindowClass, null);
                if (window == IntPtr.Zero)
                {
                    window = Win32APIHelper.FindWindow(PowerPointWindowClass, null);
                }

                if (window == IntPtr.Zero)
                {
                    Logger.Warn("OnCommand: PowerPoint is not running.");
                    return;
                }

                Win32APIHelper.SetWindowFroeground(window);
                Thread.Sleep(50);
                byte code = (byte)key;
                byte scan = Win32APIHelper.MapVirtualKey(code, 0);
                Win32APIHelper.keybd_event(code, scan, 0, 0);
                Win32APIHelper.keybd_event(code, scan, KeyUp, 0);
            }
            catch (Exception ex)
            {
                // No Windows desktop (e.g. user32 missing): the command has nothing to drive.
                Logger.Error(ex, "OnCommand: Unable to send {0}.", key);
            }
        }
    }
}
