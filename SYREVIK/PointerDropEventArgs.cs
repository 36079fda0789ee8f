/*
 * Converts a drop point into coordinates relative to hWnd's client area.
 */
using System;
using System.Windows.Forms;
using Win32API;

namespace SYREVIK
{
	public class PointerDropEventArgs:EventArgs
	{
		public int X,Y;
		public int clientX,clientY;
		public IntPtr hWnd,hParent;
		public PointerDropEventArgs( IntPtr hWnd,IntPtr hParent,int x,int y )
		{
			this.X = x;
			this.Y = y;
			this.hWnd = hWnd;
			this.hParent = hParent;
			// Mapping hWnd's client origin (0,0) to screen and then into hParent gives hWnd's
			// offset in hParent, which is then subtracted from x and y.
			user32.POINT pt = new user32.POINT();
			user32.ClientToScreen(hWnd,ref pt);
			user32.ScreenToClient(hParent,ref pt);
			this.clientX = x-pt.X;
			this.clientY = y-pt.Y;
		}
	}
}
