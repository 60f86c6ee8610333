// Stand-in for the DevCapture library's Win32 helpers (third-party): the cursor query the client calls.
using System.Runtime.InteropServices;

namespace DevCapture
{
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCURSORINFO
        {
            public int cbSize;
            public int flags;
            public System.IntPtr hCursor;
            public POINT ptScreenPos;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorInfo(out PCURSORINFO pci);
    }
}
