/*
 * Declares the Windows functions the program calls through P/Invoke, in classes named after their
 * DLLs: kernel32's ini-file reads and writes, user32's window, coordinate and device-context
 * calls, and gdi32's BitBlt. user32helper combines EnumChildWindows, GetClassName and
 * GetWindowText to find one window below a parent by its class and title.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Win32API
{
	public class kernel32
	{
		/// <summary>
		/// Copies the value, or lpDefault when the key is absent, into lpReturnedString, truncated
		/// so that it and its terminating null fit in nSize characters. It returns the count of
		/// characters copied, without that null.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
		public static extern uint GetPrivateProfileString(
			string lpApplicationName,
			string lpEntryName,
			string lpDefault,
			StringBuilder lpReturnedString,
			uint nSize,
			string lpFileName);

		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
		public static extern bool WritePrivateProfileString(
			string lpApplicationName,
			string lpEntryName,
			string lpString,
			string lpFileName);
	}

	public class user32
	{
		/// <summary>
		/// Sequential layout keeps the fields in the order and size Win32 expects, so the structs
		/// can be passed by ref or by value to the calls below.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;
		}

		/// <summary>
		/// GetClientRect sets Left and Top to 0, so the Right and Bottom it fills are the client
		/// area's width and height.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/// <summary>
		/// Called once per window; returning false stops the enumeration.
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr WindowFromPoint(POINT Point);

		[DllImport("user32.dll")]
		public static extern bool IsWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll")]
		public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll")]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);
	}

	public class gdi32
	{
		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);
	}

	public class user32helper
	{
		/// <summary>
		/// Returns the first descendant of hParent whose class is className and, when windowName is
		/// given, whose title is windowName; IntPtr.Zero when none is.
		/// </summary>
		public static IntPtr EnumWindow(IntPtr hParent, string className, string windowName)
		{
			IntPtr found = IntPtr.Zero;
			user32.EnumChildWindows(hParent, (hWnd, lParam) => {
				StringBuilder sb = new StringBuilder(261);
				user32.GetClassName(hWnd, sb, sb.Capacity);
				// string.Equals compares ordinally, so the class name must match exactly, case
				// included.
				if (!className.Equals(sb.ToString())) {
					return true;
				}
				sb.Clear();
				user32.GetWindowText(hWnd, sb, sb.Capacity);
				// A null windowName accepts any title.
				if (windowName != null && !windowName.Equals(sb.ToString())) {
					return true;
				}
				found = hWnd;
				// Stop at the first match; found keeps it for the return below.
				return false;
			}, IntPtr.Zero);
			return found;
		}
	}
}
