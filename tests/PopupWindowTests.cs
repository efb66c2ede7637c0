/*
 * Tests a PopupWindow on a live X display through the Display helpers. Each test sets up the
 * pop-up's properties and handlers, shows it, and waits until its Visible flag turns true. It then
 * checks form geometry, screen pixels or the order of raised events. xUnit makes a new instance of
 * this class for each test, so the constructor and Dispose clear leftover forms before and after
 * every test. Popups() finds the pop-up forms by their runtime type name and sorts them by Top, so
 * Last() is the lowest one on screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GARLAVIO.AlertPOP;
using Xunit;

namespace GARLAVIO.Tests
{
	public class PopupWindowTests : IDisposable
	{
		/// <summary>
		/// A fresh component per test, because xUnit builds a new class instance for each test.
		/// </summary>
		private readonly PopupWindow popup = new PopupWindow();
		/// <summary>
		/// Handlers append strings here, so the tests can assert the exact order of events.
		/// </summary>
		private readonly List<string> events = new List<string>();

		public PopupWindowTests()
		{
			// Closing forms left by an earlier test matters here, because Popups() would otherwise
			// count them.
			Display.Clear();
			popup.TitleMessage = "Title";
			popup.Message = "A message for the test";
		}

		public void Dispose()
		{
			Display.Clear();
		}

		/// <summary>
		/// The pop-ups on screen, from the top down.
		/// </summary>
		private static Form[] Popups()
		{
			// Disposed forms are filtered out, so a pop-up that has just closed is not returned.
			return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "IMPOPForm" && !f.IsDisposed).OrderBy(f => f.Top).ToArray();
		}

		private Form ShowAndWait(object id)
		{
			popup.Show(id);
			return WaitInPlace();
		}

		private Form WaitInPlace()
		{
			// Show returns before the pop-up is in place, so this pumps messages until Visible is
			// true, for up to five seconds.
			Assert.True(Display.WaitFor(() => popup.Visible), "the pop-up did not come into place");
			return Popups().Last();
		}

		private static Point InTitle(Form form)
		{
			// Clicks or hovers 10 px in from the left edge and 3 px below the top, inside the
			// title band.
			return new Point(form.Left + 10, form.Top + 3);
		}

		private static Point InMessage(Form form)
		{
			// Targets 4 px above the bottom edge, inside the message band.
			return new Point(form.Left + 10, form.Bottom - 4);
		}

		[Fact]
		public void Show_SlidesIntoTheBottomRightCornerDrawnWithItsColours()
		{
			popup.TitleBackColor1 = popup.TitleBackColor2 = Color.Red;
			popup.MsgBackColor1 = popup.MsgBackColor2 = Color.Blue;

			popup.Show("first");
			// Visible is still false right after Show, because the pop-up has not yet slid into
			// place.
			Assert.False(popup.Visible);
			Form form = WaitInPlace();

			Rectangle area = Screen.GetWorkingArea(form);
			Assert.Equal(area.Bottom, form.Bottom);
			Assert.Equal(area.Right, form.Right);
			// The width must be at least the measured message width minus 10, and at most 300.
			Assert.InRange(form.Width, TextRenderer.MeasureText(popup.Message, popup.MsgFont).Width - 10, 300);
			// Both gradient colours are equal, so any pixel in a band shows that band's colour.
			// The samples sit 4 px inside the top-right and bottom-right corners.
			Display.AssertColor(Color.Red, Display.PixelAt(new Point(form.Right - 4, form.Top + 4)));
			Display.AssertColor(Color.Blue, Display.PixelAt(new Point(form.Right - 4, form.Bottom - 4)));
		}

		[Fact]
		public void Show_DrawsImageListImagesOnTheirSide()
		{
			ImageList images = new ImageList();
			Bitmap green = new Bitmap(12, 12);
			using (Graphics g = Graphics.FromImage(green))
				g.Clear(Color.Lime);
			images.Images.Add(green);
			popup.ImageList = images;
			popup.TitleImageIndex = 0;
			popup.TitleImageAlignment = ImageAlignment.Right;
			popup.MsgImageIndex = 0;
			popup.MsgImageAlignment = ImageAlignment.Left;

			Form form = ShowAndWait("images");

			// The 12×12 lime image shows on the right in the title and on the left in the message.
			// The NotEqual checks confirm it is absent on the opposite sides.
			Display.AssertColor(Color.Lime, Display.PixelAt(new Point(form.Right - 8, form.Top + 6)));
			Assert.NotEqual(Color.Lime.ToArgb(), Display.PixelAt(new Point(form.Left + 8, form.Top + 6)).ToArgb());
			Assert.NotEqual(Color.Lime.ToArgb(), Display.PixelAt(new Point(form.Right - 8, form.Bottom - 8)).ToArgb());
			Display.AssertColor(Color.Lime, Display.PixelAt(new Point(form.Left + 8, form.Bottom - 8)));
		}

		[Fact]
		public void Show_StacksUpward_CloseByIdMovesTheUpperDown_CloseFadeClosesTheNewest()
		{
			popup.Closed += delegate(object sender, APEventArgs e) { events.Add("Closed " + e.Id); };
			popup.Show("a");
			popup.Show("b");
			ShowAndWait("c");

			Form[] forms = Popups();
			Assert.Equal(3, forms.Length);
			// The +2 allows neighbouring pop-ups to overlap by up to 2 px and still count as
			// stacked.
			Assert.True(forms[0].Bottom <= forms[1].Top + 2 && forms[1].Bottom <= forms[2].Top + 2, "not stacked");
			int top = forms[0].Top;

			popup.Close(false, "b");
			Display.Pump(200);
			Assert.Equal(new[] { "Closed b" }, events);
			Assert.True(forms[1].IsDisposed);
			// After the middle pop-up closes, the upper one moves down by one pop-up height less 2
			// px. forms[0].Height serves as that height, since all three come from the same
			// settings.
			Assert.Equal(top + forms[0].Height - 2, forms[0].Top);

			// Only forms[2] is expected to go, and forms[0] must stay open.
			popup.Close(true);
			Assert.True(Display.WaitFor(() => forms[2].IsDisposed), "the newest did not close");
			Assert.False(forms[0].IsDisposed);
		}

		[Fact]
		public void WaitTime_FadesAfterItsSeconds_HoverStopsTheFade()
		{
			popup.WaitTime = 1;
			Form form = ShowAndWait("wait");
			// With the cursor at the centre, the 2000 ms pump outlasts the 1 s WaitTime, but the
			// form must stay open.
			Display.XDoTool(string.Format("mousemove {0} {1}", form.Left + form.Width / 2, form.Top + form.Height / 2));
			Display.Pump(2000);
			Assert.False(form.IsDisposed, "it faded while the mouse was over it");

			Display.XDoTool("mousemove 0 0");
			// Once the cursor leaves, the fade must finish within 4000 ms.
			Assert.True(Display.WaitFor(() => form.IsDisposed, 4000), "it did not fade after the mouse left");
		}

		[Fact]
		public void WaitTime_ZeroStays()
		{
			// WaitTime is left unset here, and the form must survive a 2 s pump.
			Form form = ShowAndWait("stay");
			Display.Pump(2000);
			Assert.False(form.IsDisposed);
			Assert.True(popup.Visible);
		}

		[Fact]
		public void TitleClick_RaisesTitleClickedClickAndMouseEvents_ThenCloses()
		{
			popup.TitleKey = "title key";
			popup.TitleClicked += delegate(object sender, APEventClickArgs e) { events.Add("TitleClicked " + e.Id + " " + e.Key); };
			popup.Click += delegate(object sender, APEventArgs e) { events.Add("Click " + e.Id); };
			popup.MouseDown += delegate { events.Add("MouseDown"); };
			popup.MouseUp += delegate { events.Add("MouseUp"); };
			Form form = ShowAndWait("t");

			Display.Click(InTitle(form));

			// The expected order is: MouseDown, then TitleClicked with the id and TitleKey, then
			// Click, then MouseUp.
			Assert.Equal(new[] { "MouseDown", "TitleClicked t title key", "Click t", "MouseUp" }, events);
			// No handler sets Handled, so the title click must close the pop-up.
			Assert.True(Display.WaitFor(() => form.IsDisposed), "an unhandled click did not close it");
		}

		[Fact]
		public void MessageClick_Handled_KeepsItOpen()
		{
			popup.MsgKey = "message key";
			popup.MessageClicked += delegate(object sender, APEventClickArgs e)
			{
				events.Add("MessageClicked " + e.Id + " " + e.Key);
				// Setting Handled to true is what keeps the pop-up open after the message click.
				e.Handled = true;
			};
			Form form = ShowAndWait("m");

			Display.Click(InMessage(form));
			Display.Pump(1000);

			Assert.Equal(new[] { "MessageClicked m message key" }, events);
			Assert.False(form.IsDisposed);
		}

		[Fact]
		public void CloseButton_ClosesUnlessHandled_TheBodyIsNotTheButton()
		{
			bool handled = true;
			popup.CloseButton = true;
			popup.CloseButtonClicked += delegate(object sender, APEventClickArgs e)
			{
				events.Add("CloseButtonClicked " + e.Id);
				e.Handled = handled;
			};
			popup.MessageClicked += delegate(object sender, APEventClickArgs e)
			{
				events.Add("MessageClicked " + e.Id);
				e.Handled = true;
			};
			Form form = ShowAndWait("x");
			// The close button is probed 11 px left of the right edge and 10 px below the top.
			Point button = new Point(form.Right - 11, form.Top + 10);

			Display.Click(InMessage(form));
			Display.Click(button);
			Display.Pump(500);
			// The message click raises only MessageClicked, not CloseButtonClicked. While handled
			// is true, the button click does not close the form.
			Assert.Equal(new[] { "MessageClicked x", "CloseButtonClicked x" }, events);
			Assert.False(form.IsDisposed);

			handled = false;
			Display.Click(button);
			Assert.True(Display.WaitFor(() => form.IsDisposed), "an unhandled close button did not close it");
		}

		[Fact]
		public void Paint_HandsTheIdGraphicsAndRectanglesToCustomDrawing()
		{
			List<APPaintEventArgs> paints = new List<APPaintEventArgs>();
			popup.Paint += delegate(object sender, APPaintEventArgs e)
			{
				paints.Add(e);
				e.Graphics.FillRectangle(Brushes.Lime, e.MessageRectangle);
			};
			Form form = ShowAndWait("p");

			APPaintEventArgs last = paints.Last();
			Assert.Equal("p", last.Id);
			// The title and message rectangles touch, and the message rectangle ends at the form's
			// height.
			Assert.Equal(last.TitleRectangle.Bottom, last.MessageRectangle.Top);
			Assert.Equal(form.Height, last.MessageRectangle.Bottom);
			// The lime fill drawn in the handler must appear on screen in the message band.
			Display.AssertColor(Color.Lime, Display.PixelAt(InMessage(form)));
		}

		[Fact]
		public void CursorQueries_AnswerForThePopupUnderTheCursor()
		{
			Form form = ShowAndWait("q");

			Display.XDoTool(string.Format("mousemove {0} {1}", InTitle(form).X, InTitle(form).Y));
			Assert.True(popup.IsCursorInTitle());
			Assert.False(popup.IsCursorInMessage());
			Assert.Equal("q", popup.GetWindowIdUnderCursor());

			Display.XDoTool(string.Format("mousemove {0} {1}", InMessage(form).X, InMessage(form).Y));
			Assert.False(popup.IsCursorInTitle());
			Assert.True(popup.IsCursorInMessage());

			Display.XDoTool("mousemove 0 0");
			Assert.False(popup.IsCursorInMessage());
			// With the cursor at 0,0 away from every pop-up, the id query returns null.
			Assert.Null(popup.GetWindowIdUnderCursor());
		}
	}
}
