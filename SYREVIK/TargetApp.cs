using System;
using System.Drawing;

namespace SYREVIK {
    /// <summary>
    /// The captured window, read through Win32API at each call.
    /// </summary>
    public class TargetApp {
        public IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// Width of the window's client area.
        /// </summary>
        public int Width {
            get { return clientRect().Right; }
        }

        /// <summary>
        /// Height of the window's client area.
        /// </summary>
        public int Height {
            get { return clientRect().Bottom; }
        }

        Win32API.user32.RECT clientRect() {
            Win32API.user32.RECT rect = new Win32API.user32.RECT();
            Win32API.user32.GetClientRect(hWnd, ref rect);
            return rect;
        }

        /// <summary>
        /// The client area's origin in screen coordinates.
        /// </summary>
        public Point ScreenOffset() {
            Win32API.user32.POINT p = new Win32API.user32.POINT();
            Win32API.user32.ClientToScreen(hWnd, ref p);
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Where the capture starts inside the client area: the whole client area is captured, so
        /// its origin.
        /// </summary>
        public Point ClientOffset() {
            return new Point(0, 0);
        }
    }
}
