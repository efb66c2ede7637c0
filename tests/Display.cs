using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The WinForms tests share one X display, one mouse and one keyboard.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARLAVIO.Tests
{
	/// <summary>
	/// Drives the X display as a user would: pumps the message loop, moves and clicks the mouse, presses keys.
	/// </summary>
	static class Display
	{
		/// <summary>
		/// Pumps messages until the condition holds; false after the timeout.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > timeoutMs)
					return false;
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return true;
		}

		public static void Pump(int milliseconds)
		{
			WaitFor(() => false, milliseconds);
		}

		/// <summary>
		/// Runs xdotool (mouse and keyboard) and pumps messages until it is done and they are handled.
		/// </summary>
		public static void XDoTool(string arguments)
		{
			Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
			WaitFor(() => process.HasExited);
			Pump(300);
		}

		public static void Click(Point point)
		{
			XDoTool(string.Format("mousemove {0} {1} click 1", point.X, point.Y));
		}

		public static Color PixelAt(Point point)
		{
			using (Bitmap bitmap = new Bitmap(1, 1))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.CopyFromScreen(point, Point.Empty, new Size(1, 1));
				return bitmap.GetPixel(0, 0);
			}
		}

		/// <summary>
		/// Closes every form left open, and moves the mouse out of the way.
		/// </summary>
		public static void Clear()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				form.Dispose();
			XDoTool("mousemove 0 0");
		}

		public static void AssertColor(Color expected, Color actual, int tolerance = 2)
		{
			Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance,
				"expected " + expected + ", got " + actual);
		}
	}
}
