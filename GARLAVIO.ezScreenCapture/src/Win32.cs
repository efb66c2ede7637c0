/*
 * Declares the user32 and gdi32 calls for reading the screen: the desktop window and its device
 * context, the screen metrics, and BitBlt into a compatible memory DC and bitmap. Each of these
 * resources has its own release call: a DC from GetDC goes back through ReleaseDC, a DC from
 * CreateCompatibleDC is freed by DeleteDC, and a bitmap from CreateCompatibleBitmap is freed by
 * DeleteObject.
 */
using System;
using System.Runtime.InteropServices;

namespace GARLAVIO.ezScreenCapture
{
	#region User32

	/// <summary>
	/// Calls of user32.dll.
	/// </summary>
	internal sealed class User32
	{
		[DllImport("user32.dll")]
		internal static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		internal static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll")]
		internal static extern int GetSystemMetrics(SM nIndex);

		[DllImport("user32.dll")]
		internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		internal static extern bool ShowWindow(int hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		internal static extern bool SetForegroundWindow(IntPtr hWnd);
	}

	#endregion

	#region GDI32

	/// <summary>
	/// Calls of gdi32.dll.
	/// </summary>
	internal sealed class GDI32
	{
		/// <summary>
		/// Raster operation of BitBlt: copies the source as it is.
		/// </summary>
		internal const int SRCCOPY = 0x00CC0020;

		[DllImport("gdi32.dll")]
		internal static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("gdi32.dll")]
		internal static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);

		[DllImport("gdi32.dll")]
		internal static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("gdi32.dll")]
		internal static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

		[DllImport("gdi32.dll")]
		internal static extern bool DeleteDC(IntPtr hDC);

		[DllImport("gdi32.dll")]
		internal static extern bool DeleteObject(IntPtr hObject);
	}

	#endregion

	#region Structures

	/// <summary>
	/// Indexes of GetSystemMetrics.
	/// </summary>
	internal enum SM
	{
		SM_CXSCREEN = 0,
		SM_CYSCREEN = 1,
		/// <summary>
		/// Indexes 76 to 79 give the origin and size of the virtual screen spanning all monitors,
		/// while 0 and 1 give the primary screen only.
		/// </summary>
		SM_XVIRTUALSCREEN = 76,
		SM_YVIRTUALSCREEN = 77,
		SM_CXVIRTUALSCREEN = 78,
		SM_CYVIRTUALSCREEN = 79
	}

	/// <summary>
	/// The sequential layout keeps cx and then cy in memory, matching the Win32 SIZE structure of
	/// two 32-bit ints.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SIZE
	{
		public int cx;
		public int cy;
	}

	#endregion
}
