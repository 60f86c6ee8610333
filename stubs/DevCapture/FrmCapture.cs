// Stand-in for the DevCapture library's capture form (third-party, not served by any registry):
// only the members the client calls. It freezes the screen, lets the user drag a rectangle,
// puts that part of the screen on the clipboard and calls sendCapturePic.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevCapture
{
    public class FrmCapture : Form
    {
        public delegate void sendCapturePicDel();

        /// <summary>
        /// Called after the captured image is on the clipboard.
        /// </summary>
        public sendCapturePicDel sendCapturePic;

        private Bitmap screen;
        private Point start;
        private Rectangle selection;
        private bool dragging;

        /// <param name="isCaptureCursor">Whether the cursor belongs to the capture (not drawn here).</param>
        /// <param name="isFromClipBoard">Whether the capture starts from the clipboard image instead of the screen.</param>
        public FrmCapture(bool isCaptureCursor, bool isFromClipBoard)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            DoubleBuffered = true;
            Cursor = Cursors.Cross;
            KeyPreview = true;
            if (isFromClipBoard && Clipboard.ContainsImage())
            {
                screen = new Bitmap(Clipboard.GetImage());
            }
        }

        protected override void OnShown(EventArgs e)
        {
            Rectangle bounds = SystemInformation.VirtualScreen;
            if (screen == null)
            {
                screen = new Bitmap(bounds.Width, bounds.Height);
                using (Graphics g = Graphics.FromImage(screen))
                {
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
            }
            Bounds = bounds;
            BackgroundImage = screen;
            base.OnShown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                start = e.Location;
                selection = Rectangle.Empty;
            }
            else
            {
                Close();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                selection = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y),
                    Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragging)
                return;
            dragging = false;
            if (selection.Width > 0 && selection.Height > 0)
            {
                using (Bitmap part = screen.Clone(selection, screen.PixelFormat))
                {
                    Clipboard.SetImage(part);
                }
                Close();
                sendCapturePic?.Invoke();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (selection.Width > 0 && selection.Height > 0)
            {
                e.Graphics.DrawRectangle(Pens.Red, selection);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && screen != null)
            {
                screen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
