/*
 * UI tests for CaptureControl that run against a real display. Each screen test shows borderless
 * coloured forms at known bounds, captures the screen, and checks the order of events, the image
 * size and pixel colours. Region tests drive the mouse and keyboard through xdotool command
 * strings sent by Display. Filter and save tests work on small filled bitmaps and need no screen
 * content. The constructor and Dispose both call Display.Clear, so windows left by one test do not
 * reach the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARLAVIO.ezScreenCapture;
using Xunit;

namespace GARLAVIO.Tests
{
	public class CaptureControlTests : IDisposable
	{
		private static readonly Color Known = Color.FromArgb(200, 100, 50);
		/// <summary>
		/// This is read once from the primary screen. Canvas recognises the capture canvas as a
		/// visible form with a background image that covers exactly these bounds.
		/// </summary>
		private static readonly Rectangle ScreenBounds = Screen.PrimaryScreen.Bounds;

		private readonly List<string> events = new List<string>();
		private CaptureControl capture;

		public CaptureControlTests()
		{
			Display.Clear();
		}

		public void Dispose()
		{
			if (capture != null)
				capture.Dispose();
			Display.Clear();
		}

		private void NewCapture(CaptureControl control)
		{
			capture = control;
			// The handlers record event names in the order they fire, so tests can check both the
			// order and the count.
			capture.ImageCaptured += delegate { events.Add("ImageCaptured"); };
			capture.ImageCapturedEnded += delegate { events.Add("ImageCapturedEnded"); };
		}

		private static Form ShowWindow(Rectangle bounds, Color colour)
		{
			Form form = new Form();
			form.FormBorderStyle = FormBorderStyle.None;
			form.StartPosition = FormStartPosition.Manual;
			form.ShowInTaskbar = false;
			form.BackColor = colour;
			form.Bounds = bounds;
			form.Show();
			// The 300 ms pump lets the window paint before anything reads the screen.
			Display.Pump(300);
			return form;
		}

		private static Form Canvas()
		{
			return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.BackgroundImage != null && f.Bounds == ScreenBounds);
		}

		private static Bitmap Filled(Color colour, int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(colour);
			return bitmap;
		}

		private static void AssertTrialBand(Bitmap image)
		{
			// Every captured image must have a pure black pixel at x = 4, 29 rows above the
			// bottom. For the 200x200 region that is (4, 171).
			Display.AssertColor(Color.Black, image.GetPixel(4, image.Height - 29), 0);
		}

		[Fact]
		public void WholeScreen_ImageHoldsTheScreenWithTheTrialMarks()
		{
			ShowWindow(ScreenBounds, Known);
			NewCapture(new CaptureControl());
			capture.CaptureType = CaptureTypes.FullScreen;

			capture.Capture();
			// The events arrive after Capture returns, so the test waits for both before it reads
			// Image.
			Assert.True(Display.WaitFor(() => events.Count == 2));

			Assert.Equal(new[] { "ImageCaptured", "ImageCapturedEnded" }, events);
			Assert.Equal(ScreenBounds.Size, capture.Image.Size);
			Display.AssertColor(Known, capture.Image.GetPixel(ScreenBounds.Width / 2, ScreenBounds.Height / 2), 0);
			AssertTrialBand(capture.Image);
		}

		[Fact]
		public void AutoHideForm_HidesTheParentWhileCapturingAndShowsItAgain()
		{
			ShowWindow(ScreenBounds, Known);
			Form parent = ShowWindow(new Rectangle(300, 200, 200, 150), Color.Blue);
			NewCapture(new CaptureControl(parent));
			capture.CaptureType = CaptureTypes.FullScreen;

			capture.Capture();
			// The parent is already hidden when Capture returns, before either event fires.
			Assert.False(parent.Visible);
			Assert.True(Display.WaitFor(() => events.Count == 2));

			Assert.True(parent.Visible);
			// (400, 275) is the centre of the parent's area (300 to 500, 200 to 350). Reading
			// Known there shows the parent was left out of the image.
			Display.AssertColor(Known, capture.Image.GetPixel(400, 275), 0);
		}

		[Fact]
		public void Region_DraggedRectangleBecomesTheImage()
		{
			ShowWindow(ScreenBounds, Known);
			ShowWindow(new Rectangle(300, 200, 100, 80), Color.Blue);
			NewCapture(new CaptureControl());

			capture.Capture();
			Assert.True(Display.WaitFor(() => Canvas() != null), "no capture canvas");
			Display.Pump(300);
			// the canvas shows a faded copy of the screen: contrast 0.5 after brightness 0.8
			Display.AssertColor(Color.FromArgb(202, 152, 127), Display.PixelAt(new Point(600, 500)), 3);

			// The drag from (250, 150) to (450, 350) spans 200x200. The blue window at 300 to 400
			// by 200 to 280 maps to 50 to 150 by 50 to 130 in the image, so (100, 100) is blue,
			// while (190, 60), which is screen (440, 210), shows Known.
			Display.XDoTool("mousemove 250 150 mousedown 1 sleep 0.2 mousemove 350 250 sleep 0.2 mousemove 450 350 sleep 0.2 mouseup 1");
			Assert.True(Display.WaitFor(() => events.Count == 2));

			Assert.Equal(new[] { "ImageCaptured", "ImageCapturedEnded" }, events);
			Assert.Null(Canvas());
			Assert.Equal(new Size(200, 200), capture.Image.Size);
			Display.AssertColor(Color.Blue, capture.Image.GetPixel(100, 100), 0);
			Display.AssertColor(Known, capture.Image.GetPixel(190, 60), 0);
			AssertTrialBand(capture.Image);
		}

		[Fact]
		public void Region_EscapeClosesTheCanvasWithoutAnImage()
		{
			NewCapture(new CaptureControl());

			capture.Capture();
			Assert.True(Display.WaitFor(() => Canvas() != null), "no capture canvas");
			Display.XDoTool("mousemove 500 400 key Escape");
			// Escape raises only ImageCapturedEnded, and no image is set.
			Assert.True(Display.WaitFor(() => events.Count == 1));

			Assert.Equal(new[] { "ImageCapturedEnded" }, events);
			Assert.Null(Canvas());
			Assert.Null(capture.Image);
		}

		[Theory]
		[InlineData("Contrast", 100, 50, 25)]
		[InlineData("Brightness", 251, 151, 101)]
		[InlineData("GrayScale", 124, 124, 124)]
		[InlineData("AdjustColor", 251, 100, 24)]
		[InlineData("IntensityColor", 100, 100, 50)]
		[InlineData("InvertColor", 0, 255, 255)]
		public void Filters_ChangeAKnownColour(string filter, int red, int green, int blue)
		{
			NewCapture(new CaptureControl());
			// Worked values from the data: Contrast 0.5 halves (200,100,50) to (100,50,25).
			// Brightness 0.2 adds 51 (0.2 x 255) to each channel. AdjustColor adds 51 to red and
			// takes 25 from blue (50 - 25.5 gives 24). InvertColor turns red (255,0,0) into
			// (0,255,255).
			Bitmap image = Filled(filter == "InvertColor" ? Color.Red : Known, 4, 4);

			switch (filter)
			{
				case "Contrast": capture.Contrast(0.5f, ref image); break;
				case "Brightness": capture.Brightness(0.2f, ref image); break;
				case "GrayScale": capture.GrayScale(ref image); break;
				case "AdjustColor": capture.AdjustColor(0.2f, 0, -0.1f, 0, ref image); break;
				case "IntensityColor": capture.IntensityColor(0.5f, 1, 1, 1, ref image); break;
				case "InvertColor": capture.InvertColor(ref image); break;
			}

			Display.AssertColor(Color.FromArgb(red, green, blue), image.GetPixel(1, 1));
		}

		[Fact]
		public void ResizeImage_ThenSaveImageWritesIt()
		{
			NewCapture(new CaptureControl());
			capture.Image = Filled(Known, 40, 30);
			// Without arguments, the filters act on capture.Image. A uniform grey stays uniform
			// after resizing, so the centre pixel (10, 5) keeps the 124 from the filter test.
			capture.GrayScale();
			capture.ResizeImage(20, 10);
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

			capture.SaveImage(file, ImageFormat.Png);

			using (Bitmap saved = new Bitmap(file))
			{
				Assert.Equal(new Size(20, 10), saved.Size);
				Display.AssertColor(Color.FromArgb(124, 124, 124), saved.GetPixel(10, 5));
			}
			// The file is deleted only after the Bitmap is disposed, because a Bitmap opened from
			// a file keeps that file locked until then. The GUID name keeps runs from colliding.
			File.Delete(file);
		}

		[Fact]
		public void SaveImage_WithoutAnImageThrows()
		{
			NewCapture(new CaptureControl());

			// Assert.Throws requires the exact type, so a subclass of Exception would fail this
			// test.
			Assert.Throws<Exception>(() => capture.SaveImage(Path.Combine(Path.GetTempPath(), "none.png"), ImageFormat.Png));
		}
	}
}
