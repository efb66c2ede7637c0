using System.Runtime.InteropServices;

namespace GARLAVIO.AlertPOP.Native
{
	/// <summary>
	/// Window placement calls of user32.dll used to slide the pop-ups into place.
	/// </summary>
	internal sealed class Win32
	{
		#region Constants

		/// <summary>
		/// Flags of SetWindowPos.
		/// </summary>
		internal enum Messages
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOACTIVATE = 0x0010,
			SWP_SHOWWINDOW = 0x0040,
		}

		#endregion

		#region Functions

		[DllImport("user32.dll")]
		internal static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

		[DllImport("user32.dll")]
		internal static extern bool MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

		#endregion
	}
}
