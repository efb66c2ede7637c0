/*
 * Runs a borderless popup that is hidden from the taskbar. It slides up from below the bottom of
 * the working area while fading in, stays for WaitTime one-second ticks, then fades out and
 * disposes itself. Each paint lays out the title and message text, sizes the window on the first
 * paint, and records named hit-test regions ("title", "body", "button") in a RegionHandler, which
 * Inbound and InboundControl query. Open popups share IMFormList, locked through its SyncRoot:
 * fading in pushes the other popups up, and closing shifts those above down and removes this one.
 * The constructor already starts FadeInTimer, so IMFormList must be assigned before the message
 * loop delivers the first tick.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using GARLAVIO.AlertPOP.Native;

namespace GARLAVIO.AlertPOP
{
	/// <summary>
	/// The public enumeration for the IM Image alignment.
	/// </summary>
	public enum ImageAlignment
	{
		/// <summary>
		/// Values start at 1, so default(ImageAlignment) is neither member; the fields below start
		/// at Left explicitly.
		/// </summary>
		Left = 1,
		Right = 2,
	}

	#region IMPOPForm
	/// <summary>
	/// All layout, animation and hit-test state lives in internal fields that the owner sets before
	/// ShowMessage.
	/// </summary>
	internal sealed class IMPOPForm : Form
	{
		#region localdata

		internal string Message = null;
		internal string TitleMessage = null;
		internal Color MsgBC1;
		internal Color MsgBC2;
		internal Color TitleBC1;
		internal Color TitleBC2;
		/// <summary>
		/// Counted in WaitTimer ticks of 1000 ms, so it is roughly seconds; 0 disables the
		/// automatic fade-out.
		/// </summary>
		internal int WaitTime;
		internal Image MsgImage;
		/// <summary>
		/// Indexes are used only when ImageList is non-null, and then they take precedence over
		/// MsgImage and TitleImage; -1 or an out-of-range index shows no image.
		/// </summary>
		internal int MsgImageIndex = -1;
		internal int TitleImageIndex = -1;

		internal Image TitleImage;
		internal ImageAlignment MsgImageAlign = ImageAlignment.Left;
		internal ImageAlignment TitleImageAlign = ImageAlignment.Left;
		internal object MsgKey = null;
		internal object TitleKey = null;
		internal Font MsgFont;
		internal Font TitleFont;

		internal Color MsgForeColor;
		internal Color TitleForeColor;
		internal bool CloseButton;
		internal bool IsVisible = false;

		/// <summary>
		/// Selects the insert-after handle passed to SetWindowPos: -1 (topmost) or -2 (not
		/// topmost).
		/// </summary>
		internal bool IsTopMost = false;

		internal LinearGradientMode MsgGradientDir = LinearGradientMode.Vertical;
		internal LinearGradientMode TitleGradientDir = LinearGradientMode.Vertical;

		internal Image close_down;
		internal Image close_up;
		internal Color BorderColor = Color.Black;
		internal Border3DStyle BorderStyle = Border3DStyle.Flat;
		internal object Id = null;

		/// <summary>
		/// TitleRect and MessageRect are recomputed on every paint, so they are meaningful only
		/// after one has run.
		/// </summary>
		internal Rectangle TitleRect;
		internal Rectangle MessageRect;

		/// <summary>
		/// Set once the fade-in has brought the bottom edge exactly onto the working-area bottom.
		/// </summary>
		internal bool WindowProcessingCompleted = false;

		internal ImageList ImageList = null;
		internal ArrayList IMFormList;

		//Fade Counter
		private float FadeCounter;

		/// <summary>
		/// Both are captured once in the constructor and are not refreshed if the display changes.
		/// </summary>
		private Rectangle DesktopRec;
		private Rectangle ScreenBounds;
		/// <summary>
		/// Number of elapsed WaitTimer ticks, compared against WaitTime; MHover resets it.
		/// </summary>
		private int WaitCount;
		/// <summary>
		/// Ensures the window is resized and positioned from the measured layout only once.
		/// </summary>
		private bool FirstPaint = true;

		private System.Windows.Forms.Timer WaitTimer;
		private System.Windows.Forms.Timer FadeInTimer;
		private System.Windows.Forms.Timer FadeOutTimer;
		internal RegionHandler RHandler = new RegionHandler();
		#endregion localdata
		#region instance constructors

		internal IMPOPForm()
		{
			// User painting with double buffering avoids flicker during the rapid fade ticks, and
			// ResizeRedraw repaints after the first-paint resize with the final size.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			WaitTimer = new Timer();
			FadeOutTimer = new Timer();
			FadeInTimer = new Timer();
			FadeInTimer.Enabled = false;
			// Fade-in steps every 8 ms, the wait counts whole seconds, and fade-out steps every 12
			// ms.
			FadeInTimer.Interval = 8;
			WaitTimer.Enabled = false;
			WaitTimer.Interval = 1000;
			FadeOutTimer.Enabled = false;
			FadeOutTimer.Interval = 12;
			FadeInTimer.Tick += new EventHandler(FadeInTimer_Tick);
			FadeOutTimer.Tick += new EventHandler(FadeOutTimer_Tick);
			WaitTimer.Tick += new EventHandler(WaitTimer_Tick);
			DesktopRec = Screen.GetWorkingArea(this);
			ScreenBounds = Screen.GetBounds(this);
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			// The window starts fully transparent so nothing flashes before the slide-in.
			Opacity = 0.0;

			//Attach the Images to Buttons
			close_down = new Bitmap(typeof(IMPOPForm), "images.down_close.gif");
			// Both images load from embedded resources resolved relative to this type's namespace;
			// Dispose releases them.
			close_up = new Bitmap(typeof(IMPOPForm), "images.up_close.gif");
			FadeInTimer.Start();
		}

		#endregion instance constructors

		#region Dispose handler

		/// <summary>
		/// Releases the three timers, the registered regions and the close-button images before the
		/// base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				if (WaitTimer != null)
				{
					WaitTimer.Dispose();
				}
				if (FadeOutTimer != null)
				{
					FadeOutTimer.Dispose();
				}
				if (FadeInTimer != null) 
				{
					FadeInTimer.Dispose();
				}
				RHandler.Clear();
				close_down.Dispose();
				close_up.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Pauses the automatic close while the pointer is over the popup. It also cancels a
		/// fade-out already in progress, restores full opacity and resets the countdown, so the
		/// full WaitTime runs again after MLeave.
		/// </summary>
		internal void MHover()
		{
			WaitTimer.Enabled = false;
			FadeOutTimer.Enabled = false;
			Opacity = 1.0;
			FadeCounter = 1.0f;
			WaitCount = 0;
		}

		/// <summary>
		/// Resumes the countdown only when auto-close is enabled; after MHover it starts again from
		/// zero.
		/// </summary>
		internal void MLeave()
		{
			if (WaitTime != 0)
				WaitTimer.Enabled = true;
		}

		internal void ShowMessage()
		{
			// Places the form at the right edge of the working area with its top at the screen's
			// bottom, i.e. just off-screen. It is not activated, and SWP_NOSIZE keeps the current
			// size because the first paint sets the real one.
			int insertAfter = IsTopMost ? -1 : -2;
			Win32.SetWindowPos(this.Handle.ToInt32(), insertAfter, 
				DesktopRec.Width - Width, ScreenBounds.Bottom, 0, 0, 
				(int)Win32.Messages.SWP_NOACTIVATE |
				(int)Win32.Messages.SWP_NOSIZE | 
				(int)Win32.Messages.SWP_SHOWWINDOW);
			Opacity = 0.0;
			Show();
			FadeInTimer.Enabled = true;
		}

		/// <summary>
		/// With fade, FadeOutTimer_Tick later moves the sibling popups and disposes the form;
		/// without it, the siblings move at once and Form.Close runs.
		/// </summary>
		internal void Close(bool fade)
		{
			if (fade)
			{
				FadeOutTimer.Enabled = true;
			}
			else 
			{
				MoveWindowsAfterClose();
				Close();
			}
		}

		/// <summary>
		/// Regions exist only after a paint has registered them; before that, both queries return
		/// false.
		/// </summary>
		internal bool Inbound(int x, int y, out string ctlName)
		{
			return RHandler.InBounds(x, y, out ctlName);
		}

		internal bool InboundControl(int x, int y, string ctlName)
		{
			return RHandler.InBoundControl(x, y, ctlName);
		}

		#region Private methods

		/// <summary>
		/// For example, with WaitTime 5 the fifth tick (about 5 s) stops the wait and starts the
		/// fade-out.
		/// </summary>
		private void WaitTimer_Tick(object sender, EventArgs e)
		{
			WaitCount++;
			if(WaitTime <= WaitCount) 
			{
				WaitTimer.Enabled     = false;
				FadeOutTimer.Enabled  = true;
			}
		}

		/// <summary>
		/// Moves up by a quarter of the remaining distance; the int division truncates. For a
		/// distance of 40 the step is 10 and opacity is 0.065. At 5 or less it moves by a single
		/// pixel, so the bottom lands exactly on the working-area bottom, which the equality check
		/// below requires. The other popups are moved up by the same step.
		/// </summary>
		private void FadeInTimer_Tick(object sender, EventArgs e)
		{
			float newCounter;

			if (Bottom - DesktopRec.Bottom > 0) 
			{
				newCounter = (Bottom - DesktopRec.Bottom)/4;
			}
			else 
			{
				newCounter = 1f;
			}
			if (Bottom - DesktopRec.Bottom > 5)
				Top -= Convert.ToInt32(newCounter);
			else
				Top--;
			Opacity = 0.65f / newCounter;
			lock(IMFormList.SyncRoot)
			{
				foreach(Form ifm in IMFormList)
				{
					if(!ifm.Equals(this))
					{
						ifm.Top -= Convert.ToInt32(newCounter);
					}
				}
			}
			// On arrival the wait begins if enabled, and FadeCounter is set to 1, so the first
			// fade-out tick sets opacity 0.9 even though this tick left it at 0.65.
			if(DesktopRec.Bottom == Bottom)
			{
				FadeInTimer.Enabled = false;
				if (WaitTime > 0) 
				{
					WaitTimer.Enabled = true;
				}
				
				FadeCounter = 1.0f;
				IsVisible = true;
				WindowProcessingCompleted = true;
			}
		}

		/// <summary>
		/// Lowers opacity by 0.1 per tick, so a fade takes roughly eleven ticks of 12 ms. Once
		/// below zero, the siblings move and the form disposes itself.
		/// </summary>
		private void FadeOutTimer_Tick(object sender, EventArgs e)
		{
			FadeCounter = FadeCounter - 0.1f;
			Opacity = FadeCounter;
			if(FadeCounter < 0.0) 
			{
				FadeOutTimer.Enabled = false;
				IsVisible = false;
				MoveWindowsAfterClose();
				Dispose();
			}
		}

		/// <summary>
		/// Walks the shared list and shifts every popup whose Top is above this one down by Height
		/// - 2 to close the gap; this form's own entry fails the test. Each entry is cast to
		/// IMPOPForm, and the form is removed while the lock is still held.
		/// </summary>
		private void MoveWindowsAfterClose()
		{
			IMPOPForm ifmw;
			lock(IMFormList.SyncRoot)
			{
				for(int i = IMFormList.Count - 1; i > -1; i--)
				{
					ifmw = IMFormList[i] as IMPOPForm;
					if(ifmw.Top < Top)
					{
						ifmw.Top =ifmw.Top + (Height - 2);
					}
				}
				IMFormList.Remove(this);
			}
		}

		#endregion Private methods
		#region Overriden by Developers

		/// <summary>
		/// The close button is always drawn in its Inactive (disabled-looking) state here; the
		/// Pushed and Normal images appear only when DrawButton is called with those states.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (BackgroundImage == null) 
			{
				e.Graphics.Clear(Color.White);
			}
			WindowPaint(e.Graphics);
			if (CloseButton)
			{
				DrawButton(e.Graphics, ButtonState.Inactive);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Returns early without a title, because the button sits in the title bar. The button is a
		/// 14×14 image 18 px from the right edge, and re-adding the "button" key replaces its
		/// earlier region.
		/// </summary>
		internal void DrawButton(Graphics g, ButtonState buttonState)
		{
			if (TitleMessage == null)
				return;
			if (buttonState == ButtonState.Pushed)
			{
				g.DrawImage(close_down, Width - 18, 3, 14, 14);
			}
			else if (buttonState == ButtonState.Normal)
			{
				g.DrawImage(close_up, Width - 18, 3, 14, 14);
			}
			else
			{
				ControlPaint.DrawImageDisabled(g, close_down, Width - 18, 3, Color.Transparent);
			}
		     RHandler.Add(new Region(new Rectangle(Width - 18, 3, 14, 14)), "button");
		}

		#endregion Overriden by Developers

		#region private methods

		/// <summary>
		/// Layout runs top-down: the title band's height becomes messageTop, and windowWidth and
		/// windowHeight gather the largest widths and the summed heights, which the first paint
		/// applies to the window.
		/// </summary>
		private void WindowPaint(System.Drawing.Graphics g)
		{
			StringAlignment lineAlignment = StringFormat.GenericTypographic.LineAlignment;
			StringAlignment alignment = StringFormat.GenericTypographic.Alignment;
			try
			{
				SolidBrush msgBrush = new SolidBrush(MsgForeColor);
				SolidBrush titleBrush = new SolidBrush(TitleForeColor);
				SizeF maxSize;
				int windowHeight = 0;
				int windowWidth = 0;
				maxSize = new SizeF(0, 700);
				// The GenericTypographic values saved above are written back in the finally block,
				// even when painting throws.
				StringFormat.GenericTypographic.Alignment = StringAlignment.Near;
				StringFormat.GenericTypographic.LineAlignment = StringAlignment.Center;
				StringFormat format = new StringFormat();
				if(TitleMessage != null) 
				{
					int chars;
					int lines;
					Rectangle ImageRec = new Rectangle(0, 0, 0, 0);
					SizeF titleStringSz = MeasureString( g, TitleMessage, TitleFont, format);
					Image TitleImg = null;
					if(ImageList != null)
					{
						if (TitleImageIndex > -1 && TitleImageIndex <= (ImageList.Images.Count - 1))
						{
							TitleImg = ImageList.Images[TitleImageIndex];
						}
					}
					else
					{
						if (TitleImage != null)
							TitleImg = TitleImage;
					}
					if (TitleImg != null)
					{
						ImageRec.Width = TitleImg.Width + 4;
						ImageRec.Height = TitleImg.Height;
					}
					// Title width is capped at 300 plus the image width. A 120 px title with a 16
					// px image (ImageRec.Width 20) gives 150, or 166 with the close button.
					if (titleStringSz.Width > 300)
					{
						if (TitleImg != null)
						{
							maxSize.Width = 300 + ImageRec.Width;
						}
						else
							maxSize.Width = 300;
					}
					else
					{
						maxSize.Width = titleStringSz.Width + 10 + ImageRec.Width;
					}
					if (CloseButton)
						maxSize.Width =maxSize.Width + 16;
					windowWidth = Convert.ToInt32(maxSize.Width);
					
					// Measuring again within maxSize wraps the title to that width; the band
					// height is then raised to at least the image height plus 1.
					SizeF stringSize = g.MeasureString(TitleMessage, TitleFont, maxSize, format, out chars, out lines);
					Size size = new Size(0, 0);
					size.Width = Convert.ToInt32(Math.Ceiling(stringSize.Width));
					size.Height = Convert.ToInt32(Math.Ceiling(stringSize.Height));
					if (ImageRec.Height > size.Height)
						size.Height = ImageRec.Height + 1;
					windowHeight = size.Height;
					if (BackgroundImage == null)
					{
						DrawGradient(g, TitleBC1, TitleBC2, TitleGradientDir, new Rectangle(0, 1, Width, windowHeight));
					}
						
					TitleRect = new Rectangle(1, 0, Width - 2, windowHeight);
					if (TitleImg != null)
					{
						if (TitleImageAlign == ImageAlignment.Left)
						{
							g.DrawImage(TitleImg, 4, 2, TitleImg.Width, TitleImg.Height);
							g.DrawString(TitleMessage, TitleFont, titleBrush, new RectangleF(4 + ImageRec.Width, 2, size.Width, windowHeight), format);
						    RHandler.Add(new Region(new Rectangle(0, 0, windowWidth, windowHeight)), "title");
						}
						else if (TitleImageAlign == ImageAlignment.Right)
						{
							g.DrawImage(TitleImg, Width - ImageRec.Width - 2, 2, TitleImg.Width, TitleImg.Height);
							g.DrawString(TitleMessage, TitleFont, titleBrush, new RectangleF(2, 2, windowWidth - ImageRec.Width, windowHeight), format);
						    RHandler.Add(new Region(new Rectangle(0, 0, windowWidth, windowHeight)), "title");
							
						}
					}
					else
					{
						g.DrawString(TitleMessage, TitleFont, titleBrush, new RectangleF(4, 2, size.Width, windowHeight), format);
						RHandler.Add(new Region(new Rectangle(0, 0, Width, windowHeight)), "title");
					}
				}
				if(Message != null) 
				{
					int chars;
					int lines;
					Rectangle ImageRec = new Rectangle(0, 0, 0, 0);
					int messageTop = windowHeight;
					SizeF msgStringSz = g.MeasureString(Message, MsgFont);
					Image msgImg = null;
					if(ImageList != null)
					{
						if (MsgImageIndex > -1 && MsgImageIndex <= (ImageList.Images.Count - 1))
						{
							msgImg = ImageList.Images[MsgImageIndex];
						}
					}
					else
					{
						if (MsgImage != null)
							msgImg = MsgImage;
					}
					if (msgImg != null)
					{
						ImageRec.Width = msgImg.Width + 4;
						ImageRec.Height = msgImg.Height;
					}
					// The message can widen the layout only while it is still under 300 px, and
					// never beyond 300.
					if (maxSize.Width < 300)
					{
						if (msgStringSz.Width > 300)
						{
							maxSize.Width = 300;
						}
						else if (maxSize.Width < (msgStringSz.Width + ImageRec.Width))
						{
							maxSize.Width = msgStringSz.Width + 10 + ImageRec.Width;
						}
					}
					if (windowWidth < maxSize.Width)
					{
						windowWidth = Convert.ToInt32(maxSize.Width);
					}
					SizeF stringSize = g.MeasureString(Message, MsgFont, maxSize, format, out chars, out lines);
					Size size = new Size(0, 0);
					size.Width = Convert.ToInt32(Math.Ceiling(stringSize.Width));
					// Four pixels of padding are added below the wrapped message text.
					size.Height = Convert.ToInt32(Math.Ceiling(stringSize.Height)) + 4;
					if (windowWidth < (size.Width + ImageRec.Width + 6))
					{
						windowWidth = size.Width + ImageRec.Width + 6;
					}
					// Total height is the title band plus the taller of the message text and its
					// image.
					if (ImageRec.Height > size.Height)
						windowHeight = ImageRec.Height + messageTop;
					else
						windowHeight = size.Height + messageTop;
					if (BackgroundImage == null)
					{
						DrawGradient(g, MsgBC1, MsgBC2, MsgGradientDir,
							new Rectangle(1, messageTop, Width, size.Height));
					}
					MessageRect = new Rectangle(1, messageTop, Width - 2, size.Height);
					
					if (msgImg != null)
					{
						if (MsgImageAlign == ImageAlignment.Left)
						{
							g.DrawImage(msgImg, 4, messageTop, msgImg.Width, msgImg.Height);
							g.DrawString(Message, MsgFont, msgBrush, new RectangleF(4 + ImageRec.Width, messageTop, size.Width, size.Height), format);
						    RHandler.Add(new Region(new RectangleF(0, messageTop, windowWidth, windowHeight)), "body");
						}
						else if (MsgImageAlign == ImageAlignment.Right)
						{
							g.DrawImage(msgImg, Width - ImageRec.Width - 2, messageTop, msgImg.Width, msgImg.Height);
							g.DrawString(Message, MsgFont, msgBrush, new RectangleF(2, messageTop, windowWidth - ImageRec.Width, size.Height), format);
						    RHandler.Add(new Region(new Rectangle(0, messageTop, windowWidth, size.Height)), "body");
						}
					}
					else
					{
						g.DrawString(Message, MsgFont, msgBrush, new RectangleF(4, messageTop, windowWidth, size.Height), format);
						RHandler.Add(new Region(new Rectangle(0, messageTop, windowWidth, size.Height)), "body");
					}
				}
				// Flat and Adjust draw a 1 px line in BorderColor; the other styles use the system
				// 3D border.
				if (BorderStyle == Border3DStyle.Flat || BorderStyle == Border3DStyle.Adjust)
				{
					using (Pen borderPen = new Pen(BorderColor))
						g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
				}
				else
				{
					ControlPaint.DrawBorder3D(g, 0, 0, Width, Height, BorderStyle);
				}
				// Sizes the window to the measured layout and puts it just below the working area,
				// from where the fade-in timer slides it up.
				if (FirstPaint)
				{
					FirstPaint = false;
					Win32.MoveWindow(Handle.ToInt32(), DesktopRec.Width - windowWidth, DesktopRec.Bottom + 1, windowWidth, windowHeight, true);
				}
				msgBrush.Dispose();
				titleBrush.Dispose();
				format.Dispose();
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
			finally
			{
				StringFormat.GenericTypographic.Alignment = alignment;
				StringFormat.GenericTypographic.LineAlignment = lineAlignment;
			}
		}

		/// <summary>
		/// Width 0 measures without wrapping. For bold fonts, it adds the difference between the
		/// bold and regular extents from MeasureCharacterRanges; if bold measures 110 and regular
		/// 100, the result grows by 10.
		/// </summary>
		private SizeF MeasureString(Graphics graphics, string text, Font font, StringFormat format)
		{
			SizeF result = graphics.MeasureString(text, font, 0, format);

			// Here`s where the magic starts if the font is bold...
			if(font.Bold)
			{
				// First... we need to measure the string`s bounds with the font...
				SizeF boldSize = System.Drawing.SizeF.Empty;
				SizeF plainSize = System.Drawing.SizeF.Empty;

				using(StringFormat measuringFormat = new StringFormat(format))
				{
					measuringFormat.SetMeasurableCharacterRanges(new CharacterRange[] {new CharacterRange(0, text.Length)});
					Region[] chars = graphics.MeasureCharacterRanges(text, font, new RectangleF(0, 0, float.MaxValue, float.MaxValue), measuringFormat);
					if(chars.Length > 0)
						boldSize = chars[0].GetBounds(graphics).Size;

					Font plainFont = null;

					try
					{
						// Now we`ll measure the string again with the similar plain font...
						
						try
						{
							plainFont = new Font(font, FontStyle.Regular);
						}
						catch(ArithmeticException)
						{
							plainFont = new Font(font, FontStyle.Regular);
						}
						chars = graphics.MeasureCharacterRanges(text, plainFont, new RectangleF(0, 0, float.MaxValue, float.MaxValue), measuringFormat);
						if(chars.Length > 0)
							plainSize = chars[0].GetBounds(graphics).Size;
					}
					finally
					{
						if(plainFont != null)
							plainFont.Dispose();
					}
				}

				// ... and now... we`ll widen the measured size by the difference
				//     between the bold and the plain font.
				result.Width += boldSize.Width - plainSize.Width;
				result.Height += boldSize.Height - plainSize.Height;
			}

			// and finally we`re done!
			return result;
		}

		/// <summary>
		/// The brush rectangle is one pixel taller on each side than the filled one. For a height
		/// of 20 the gradient spans y-1 to y+21, so the filled area lies entirely inside one
		/// gradient span.
		/// </summary>
		private void DrawGradient(Graphics g, Color color1, Color color2, LinearGradientMode mode, Rectangle rec)
		{
			Rectangle fillRec = new Rectangle(rec.X, rec.Y, rec.Width, rec.Height);
			
			fillRec.Inflate(0, 1);
			using (LinearGradientBrush brush = new LinearGradientBrush(fillRec, color1, color2, mode))
				g.FillRectangle(brush, rec);
		}

		#endregion Private methods
	}

	#endregion IMPOPForm
	#region RegionHandler
	/// <summary>
	/// Maps a name to a Region; Add replaces any existing entry with the same key.
	/// </summary>
	internal sealed class RegionHandler
	{
		private Hashtable RegionCol = new Hashtable();
		public RegionHandler()
		{
			
		}
		internal void Add(Region rgn, string key)
		{
			if (!RegionCol.ContainsKey(key))
			{
				RegionCol.Add(key, rgn);
			}
			else
			{
				RegionCol[key] = rgn;
			}
		}
		internal void Clear()
		{
			RegionCol.Clear();
		}
		/// <summary>
		/// Index refers to a snapshot of the keys in Hashtable order, which is unspecified, so it
		/// does not follow insertion order.
		/// </summary>
		internal void Remove(int index)
		{
			RegionCol.Remove(new ArrayList(RegionCol.Keys)[index]);
		}
		internal void Remove(string key)
		{
			RegionCol.Remove(key);
		}
		internal int Count
		{
			get {return RegionCol.Count;}
		}
		/// <summary>
		/// Returns the first region that contains the point, in Hashtable order. The "button"
		/// region lies inside "title", so either name may be reported there; InboundControl tests
		/// one specific name instead.
		/// </summary>
		internal bool InBounds(int x, int y, out string ctl)
		{
			IDictionaryEnumerator ie = RegionCol.GetEnumerator();
			while (ie.MoveNext())
			{
				Region rgn = (Region)ie.Value;
				if (rgn.IsVisible(x, y))
				{
					ctl = (string)ie.Key;
					return true;
				}
			}
			ctl = null;
			return false;
		}
		internal bool InBoundControl(int x, int y, string ctlName)
		{
			
			IDictionaryEnumerator ie = RegionCol.GetEnumerator();
			while (ie.MoveNext())
			{
				string key = (string)ie.Key;
				if (key == ctlName)
				{
					Region rgn = (Region)ie.Value;
					if (rgn.IsVisible(x, y))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Outlines the bounds of every registered region in green-yellow, rounded to whole pixels.
		/// </summary>
		internal void Draw(Graphics g)
		{
			IDictionaryEnumerator ie = RegionCol.GetEnumerator();
			while (ie.MoveNext())
			{
				Region rgn = (Region)ie.Value;
				Rectangle rec;
				RectangleF rcf= rgn.GetBounds(g);
				rec = new Rectangle(Convert.ToInt32(rcf.X), Convert.ToInt32(rcf.Y), Convert.ToInt32(rcf.Width), Convert.ToInt32(rcf.Height));
				g.DrawRectangle(new Pen(Color.GreenYellow), rec);
			}
		}
	}
	#endregion RegionHandler
}
