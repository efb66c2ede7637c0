/*
 * Copies the desktop into a managed Bitmap through GDI: it takes the desktop device context,
 * copies its pixels into a compatible bitmap in a memory DC, then converts that bitmap. With
 * multi-screen allowed, the size and origin come from the virtual screen spanning all monitors;
 * otherwise the primary screen is copied from 0,0. Returns null if the GDI bitmap cannot be
 * created.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GARLAVIO.ezScreenCapture
{
	internal class CaptureScreen
	{
		protected static IntPtr m_HBitmap;

		internal static Bitmap GetDesktopImage(bool allowMultiScreen)
		{
			SIZE size;
			
			IntPtr hDC = User32.GetDC( User32.GetDesktopWindow());
			IntPtr hMemDC = GDI32.CreateCompatibleDC( hDC );
			
			if(allowMultiScreen)
				size.cx = User32.GetSystemMetrics(SM.SM_CXVIRTUALSCREEN);
			else
				size.cx = User32.GetSystemMetrics(SM.SM_CXSCREEN);	
			if (allowMultiScreen)
				size.cy = User32.GetSystemMetrics(SM.SM_CYVIRTUALSCREEN );
			else
				size.cy = User32.GetSystemMetrics(SM.SM_CYSCREEN);


			m_HBitmap = GDI32.CreateCompatibleBitmap(hDC, size.cx, size.cy );
			
			if (m_HBitmap != IntPtr.Zero)
			{
				IntPtr hOld = GDI32.SelectObject( hMemDC, m_HBitmap);
				// The virtual screen's left and top can be negative when a monitor sits left of or
				// above the primary one, so they are used as the source offset and the copy still
				// lands at 0,0.
				GDI32.BitBlt(hMemDC, 0, 0, size.cx, size.cy, hDC, allowMultiScreen ? User32.GetSystemMetrics(SM.SM_XVIRTUALSCREEN) : 0, allowMultiScreen ? User32.GetSystemMetrics(SM.SM_YVIRTUALSCREEN) : 0, GDI32.SRCCOPY);
				// Selects the old object back so the bitmap is no longer held by the memory DC
				// when it is deleted.
				GDI32.SelectObject(hMemDC, hOld);
				GDI32.DeleteDC(hMemDC);
				User32.ReleaseDC( User32.GetDesktopWindow(), hDC );		
				
				// FromHbitmap copies the bitmap, so the GDI bitmap is deleted after it.
				Bitmap image = Image.FromHbitmap(m_HBitmap);
				GDI32.DeleteObject(m_HBitmap);
				return image;
			}
			// On failure, both DCs are still released before returning null.
			GDI32.DeleteDC(hMemDC);
			User32.ReleaseDC(User32.GetDesktopWindow(), hDC);
			return null;
		}
	}
}
