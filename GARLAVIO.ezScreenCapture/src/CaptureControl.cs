using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using GARLAVIO.ezScreenCapture.License;
namespace GARLAVIO.ezScreenCapture
{
	/// <summary>
	/// Captures the screen, or a region of it selected with the mouse, into a Bitmap image
	/// </summary>
	[ToolboxBitmap(typeof(CaptureControl))]
	[LicenseProvider(typeof(GARLAVIOLicenseProvider))]
	[ToolboxItem(true), DesignTimeVisible(true)]
	[ComVisible(false)]
	public partial class CaptureControl : Component
	{
		System.ComponentModel.License license;

    #region Variable

		private Form ScreenCanvas;
		private Bitmap OverlayImg;
		private Bitmap BackgroundImg;
		private Bitmap BitBlt;
		private Graphics gBitBlt;
		private Point ptsStart;
		private Rectangle recOld;

		private bool IsMouseButtonDown = false;
		private bool _multiScreenCapture = true;
		private bool _autoHideForm = true;
    internal ContainerControl parentControl;
		public Bitmap Image = null;
		private System.Windows.Forms.Timer timer = null;
		private int _wait;
		private CaptureTypes _captureType;
#if TRIAL
		bool _trial = true;
#else
		bool _trial = false;
#endif

#endregion
    #region Constructor

    public CaptureControl(System.ComponentModel.IContainer container) : this()
		{
  		   container.Add(this);
		}
        public CaptureControl(ContainerControl parentControl) : this()
        {
            this.parentControl = parentControl;
        }
        #endregion

        #region Property

        /// <summary>
        /// Gets the form that is used to capture instructions telling it where to capture the screen image
        /// </summary>
        [Browsable(false)]
        public ContainerControl ContainerControl
        {
            get { return parentControl; }
            set { parentControl = value; }
        }
        public override ISite Site
        {
            set
            {
                base.Site = value;

                if (value == null)
                    return;

                IDesignerHost host = value.GetService(typeof(IDesignerHost))
                       as IDesignerHost;
                if (host == null)
                    return;

                IComponent rootComponent = host.RootComponent;

                ContainerControl = rootComponent as ContainerControl;
            }
        }

		/// <summary>
		/// Type of screen capture
		/// </summary>
		[Category("Behavior"),Browsable(true),DefaultValue(CaptureTypes.Region), Description("Type of screen capture.")]
		public CaptureTypes CaptureType
		{
			set{_captureType = value;}
			get{return _captureType;}
		}
    
		/// <summary>
		/// Forces a delay and let desktop repaint itself
		/// </summary>
		[Category("Behavior")]
			[Browsable(true)]
			[DefaultValue(145), Description("Forces a delay and let desktop repaint itself.")]
			public int Wait
		{
			get{return _wait;}
			set
			{
				_wait = value;
				timer.Interval = _wait;
			}
		}
		/// <summary>
		/// Allow capturing across all screens
		/// </summary>
		[Category("Behavior")]
			[Browsable(true)]
			[DefaultValue(true), Description("Allow capturing across all screens when the user has more then one monitor or LCD.")]
			public bool MultiScreenCapture
		{
			get{return _multiScreenCapture;}
			set
			{
				_multiScreenCapture = value;
			}
		}
		/// <summary>
		/// Auto hide form
		/// </summary>
		[Category("Behavior")]
			[Browsable(true)]
			[DefaultValue(true), Description("Hide the parent form when a capture starts.")]
			public bool AutoHideForm
		{
			get{return _autoHideForm;}
			set
			{
				_autoHideForm = value;
			}
		}
#endregion
    #region SaveImage

		/// <summary>
		/// Save the current embedded cache image file to disk
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="imageFormat"></param>
		[DefaultValue(true), Description("Save captured image to disk.")]
			[Browsable(false)]
			public void SaveImage(string filename, ImageFormat imageFormat)
		{
			if (Image != null)
				Image.Save(filename, imageFormat);
			else
				throw new Exception("The Bitmap cache doesn't contain an image");
		}

#endregion

    #region Image Filters

		public void Contrast(float value)
		{
			GraphicsLib.ApplyMatrixToBitmap(Image,GraphicsLib.ColorMatrixContrast(value));
		}
		public void Contrast(float value, ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixContrast(value));
		}

		public void Brightness(float value)
		{
			GraphicsLib.ApplyMatrixToBitmap(Image,GraphicsLib.ColorMatrixBrightness(value));
		}
		public void Brightness(float value, ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixBrightness(value));
		}

		public void GrayScale()
		{
			GraphicsLib.ApplyMatrixToBitmap(Image, GraphicsLib.ColorMatrixGrayScale());
		}
		public void GrayScale(ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixGrayScale());
		}

		public void AdjustColor(float red, float green, float blue, float alpha)
		{
			GraphicsLib.ApplyMatrixToBitmap(Image, GraphicsLib.ColorMatrixColorAdjust(red, green, blue, alpha));
		}
		public void AdjustColor(float red, float green, float blue, float alpha, ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixColorAdjust(red, green, blue, alpha));
		}

		public void IntensityColor(float red, float green, float blue, float alpha)
		{
			GraphicsLib.ApplyMatrixToBitmap(Image,GraphicsLib.ColorMatrixColorIntensity(red, green, blue, alpha));
		}
		public void IntensityColor(float red, float green, float blue, float alpha, ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixColorIntensity(red, green, blue, alpha));
		}

		public void InvertColor()
		{
			GraphicsLib.ApplyMatrixToBitmap(Image, GraphicsLib.ColorMatrixInvert());
		}
		public void InvertColor(ref Bitmap image)
		{
			GraphicsLib.ApplyMatrixToBitmap(image, GraphicsLib.ColorMatrixInvert());
		}

		public void ResizeImage(int width, int height) 
		{
			if (Image != null)
			{
				//Copy image, resize and then put back into Image
				Bitmap temp = new Bitmap(width, height);
				Graphics g1 = Graphics.FromImage(temp);

				g1.DrawImage(Image, new System.Drawing.Rectangle(0, 0, width, height), 
					new System.Drawing.Rectangle(0, 0, Image.Width, Image.Height), GraphicsUnit.Pixel);
				Image.Dispose();

				Image = new Bitmap(width, height);
				Graphics g2 = Graphics.FromImage(Image);
				g2.DrawImage(temp, 0, 0);
				g2.Dispose();

				g1.Dispose();
				temp.Dispose();
			}
		}

#endregion
    #region Mouse Event handling
		private void ScreenCanvas_MouseUp(object sender, MouseEventArgs e)
		{
			if (IsMouseButtonDown == false) return;
			Point ptsEnd = new Point(e.X, e.Y);
			Point ptTemp = new Point(0, 0);

			IsMouseButtonDown = false;

			if (ptsStart.X > ptsEnd.X) 
			{
				ptTemp.X = ptsStart.X;
				ptsStart.X = ptsEnd.X;
				ptsEnd.X = ptTemp.X;
			}
			if (ptsStart.Y > ptsEnd.Y)
			{
				ptTemp.Y = ptsStart.Y;
				ptsStart.Y = ptsEnd.Y;
				ptsEnd.Y = ptTemp.Y;
			}
			Rectangle rec = new Rectangle(
				ptsStart.X,
				ptsStart.Y,
				ptsEnd.X - ptsStart.X,
				ptsEnd.Y - ptsStart.Y
				);
			if (rec.Width==0 || rec.Height==0)
				return;

			if (Image == null)
			{
				Image = new Bitmap(rec.Width, rec.Height);
			}
			else
			{
				Image.Dispose();
				Image=null;
				Image = new Bitmap(rec.Width, rec.Height);
			}

			/* Always capture using GraphicsUnit.Pixel because if a high DPI is
			   used you get the wrong area of the screen being captured */

			Graphics g = Graphics.FromImage(Image);
        	g.DrawImage(OverlayImg, 0, 0, rec, GraphicsUnit.Pixel);
			g.Dispose();
			
			if (_trial)
				DisplayTrialMessage(Image);

			if (imageCapturedHandler != null)
				imageCapturedHandler(this, new EventArgs());

			ScreenCanvas.Close();
			ScreenCanvas.Dispose();
			GraphicsLib.ShowTaskBar();
			CheckAutoHide();

			if (imageCapturedEndedHandler != null)
				imageCapturedEndedHandler(this, new EventArgs());
		}

		private void DisplayTrialMessage (Bitmap image)
		{
			Graphics g = Graphics.FromImage(image);

			g.DrawString("TRIAL VERSION",
				new Font("Arial",15),
				new SolidBrush(Color.Black),
				new PointF(10,10));

			g.DrawString("TRIAL VERSION",
				new Font("Arial",15),
				new SolidBrush(Color.White),
				new PointF(8,8));

			Rectangle r;
			r = new Rectangle();
			r.Location = new Point(5, image.Height - 28);
			r.Size = Size.Truncate(g.MeasureString("Purchase a registered version of ezScreenCapture at www.vendor.example", new Font("Verdana",14)));
			
			r.Inflate(2, 2);
			g.FillRectangle(new SolidBrush(Color.Black), r);

			g.DrawString("Purchase a registered version of ezScreenCapture at www.vendor.example",
				new Font("Verdana",14),
				new SolidBrush(Color.White),
				new PointF(5, image.Height - 28));

			g.Dispose();
		}

		private void ScreenCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (IsMouseButtonDown)
			{
				Graphics G;
				Rectangle rec;

				G = ScreenCanvas.CreateGraphics();

				rec = new Rectangle();
				rec.X = (e.X > ptsStart.X) ? ptsStart.X : e.X;
				rec.Y = (e.Y > ptsStart.Y) ? ptsStart.Y : e.Y;
				rec.Width = (e.X > ptsStart.X) ? e.X - ptsStart.X : ptsStart.X - e.X;
				rec.Height = (e.Y > ptsStart.Y) ? e.Y - ptsStart.Y : ptsStart.Y - e.Y;
				if (recOld.IsEmpty)
					gBitBlt.DrawImage(BackgroundImg, 0, 0);
				else
					gBitBlt.DrawImage(BackgroundImg, recOld, recOld, GraphicsUnit.Pixel);

				gBitBlt.DrawImage(OverlayImg, rec, rec, GraphicsUnit.Pixel);
				gBitBlt.DrawRectangle(Pens.Black, new Rectangle(rec.X, rec.Y, rec.Width - 1, rec.Height - 1));

				G.DrawImage(BitBlt, 0, 0);
				G.Dispose();

				recOld = rec;
			}
		}

		private void ScreenCanvas_MouseDown(object sender, MouseEventArgs e)
		{
			IsMouseButtonDown = true;
			ptsStart.X = e.X;
			ptsStart.Y = e.Y;

			recOld = new Rectangle();

			gBitBlt.DrawImage(BackgroundImg, 0, 0);
		}
#endregion
    #region Initialisation
		private void timer_Tick(object sender, EventArgs e)
		{
			timer.Stop();
			RecreateScreenCanvas();
			Rectangle rec;
			Screen[] aScreens = Screen.AllScreens;
			
			if (aScreens.Length > 1 && MultiScreenCapture == true)
			{
				rec = SystemInformation.VirtualScreen;
			}
			else
			{
				rec = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
			}

			//clean-up
			if (BackgroundImg != null)
			{
				BackgroundImg.Dispose();
				BackgroundImg = null;
			}

			if (OverlayImg != null)
			{
				OverlayImg.Dispose();
				OverlayImg = null;
			}

			if (BitBlt != null)
			{
				gBitBlt.Dispose();
				BitBlt.Dispose();
				BitBlt = null;
			}

			if (CaptureType == CaptureTypes.Region)
			{
				ScreenCanvas.Bounds = rec;
				BackgroundImg = CaptureScreen.GetDesktopImage(MultiScreenCapture);
				OverlayImg = new Bitmap(BackgroundImg);

				BitBlt = new Bitmap(rec.Width, rec.Height);
				gBitBlt = Graphics.FromImage(BitBlt);

				ColorMatrix matrix = GraphicsLib.MultiplyMatrix(GraphicsLib.ColorMatrixContrast(0.5f), GraphicsLib.ColorMatrixBrightness(0.8f));

				GraphicsLib.ApplyMatrixToBitmap(BackgroundImg,matrix);
				GraphicsLib.HideTaskBar();
				if (_trial)
				{
					DisplayTrialMessage(BackgroundImg);
					DisplayTrialMessage(OverlayImg);
				}

				ScreenCanvas.BackgroundImage = BackgroundImg;
				ScreenCanvas.Visible = true;
			}
			else
			{
				ScreenCanvas.Dispose();
				if (Image != null)
				{
					Image.Dispose();
					Image=null;
				}

  				Image = CaptureScreen.GetDesktopImage(MultiScreenCapture);

				if (_trial)
					DisplayTrialMessage(Image);

				if (imageCapturedHandler != null)
					imageCapturedHandler(this, new EventArgs());

				GraphicsLib.ShowTaskBar();
				CheckAutoHide();
  			
				if (imageCapturedEndedHandler != null)
					imageCapturedEndedHandler(this, new EventArgs());
			}
		}

		/// <summary>
		/// Start capturing an image
		/// </summary>
		public void Capture()
		{
			CheckAutoHide();
			timer.Start();
		}

		private void CheckAutoHide()
		{
			if (AutoHideForm && parentControl is Form && parentControl != null)
			{
				if ((parentControl as Form).Visible)
				{
					User32.ShowWindow(parentControl.Handle.ToInt32(), 0);
				}
				else
				{
					User32.ShowWindow(parentControl.Handle.ToInt32(), 5);
					User32.SetForegroundWindow(parentControl.Handle);
				}
			}
		}
#endregion
    #region Clean-up
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (ScreenCanvas != null)
				ScreenCanvas.Dispose();

			if (BackgroundImg !=null)
				BackgroundImg.Dispose();

			if (OverlayImg!=null)
				OverlayImg.Dispose();

			if (BitBlt!=null)
			{
				BitBlt.Dispose();
				gBitBlt.Dispose();
			}

			if (timer != null)
				timer.Dispose();

			if (license != null)
				license.Dispose();
		}


#endregion

		#region Events
		
		protected void ScreenCanvas_Disposed(object sender, EventArgs e)
		{
			ScreenCanvas.MouseDown-=new MouseEventHandler(ScreenCanvas_MouseDown);
			ScreenCanvas.MouseMove-=new MouseEventHandler(ScreenCanvas_MouseMove);
			ScreenCanvas.MouseUp-=new MouseEventHandler(ScreenCanvas_MouseUp);
			ScreenCanvas.KeyUp-=new KeyEventHandler(ScreenCanvas_KeyUp);
		}

		public delegate void ImageCapturedHandler(object sender, System.EventArgs e);

		/// <summary>
		/// Raised when a image captured
		/// </summary>
		[Category("Action")]
			[Browsable(true)]
			[Description("Raised after a screen image has been captured")]
		public event ImageCapturedHandler ImageCaptured
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { imageCapturedHandler = (ImageCapturedHandler) 
					  System.Delegate.Combine(imageCapturedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { imageCapturedHandler = (ImageCapturedHandler) 
						 System.Delegate.Remove(imageCapturedHandler, value); }
		}

		public delegate void ImageCapturedEndedHandler(object sender, System.EventArgs e);
		/// <summary>
		/// When a image is captured or ESC key pressed
		/// </summary>
		[Category("Action")]
			[Browsable(true)]
			[Description("Raised after a screen image has been captured or the escape key was pressed")]
		public event ImageCapturedEndedHandler ImageCapturedEnded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { imageCapturedEndedHandler = (ImageCapturedEndedHandler) 
					  System.Delegate.Combine(imageCapturedEndedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { imageCapturedEndedHandler = (ImageCapturedEndedHandler) 
						 System.Delegate.Remove(imageCapturedEndedHandler, value); }
		}

		private ImageCapturedHandler imageCapturedHandler;
		private ImageCapturedEndedHandler imageCapturedEndedHandler;
	#endregion

    #region Methods

		//Method to create the canvas form 
		private void RecreateScreenCanvas()
		{
            //Create Form
            ScreenCanvas = new Form();
			ScreenCanvas.FormBorderStyle = FormBorderStyle.None;
			ScreenCanvas.StartPosition = FormStartPosition.Manual;
			ScreenCanvas.KeyPreview = false;
			ScreenCanvas.Text = "";

			ScreenCanvas.MouseDown+=new MouseEventHandler(ScreenCanvas_MouseDown);
			ScreenCanvas.MouseMove+=new MouseEventHandler(ScreenCanvas_MouseMove);
			ScreenCanvas.MouseUp+=new MouseEventHandler(ScreenCanvas_MouseUp);
			ScreenCanvas.KeyUp+=new KeyEventHandler(ScreenCanvas_KeyUp);
			ScreenCanvas.Disposed+=new EventHandler(ScreenCanvas_Disposed);
		}

#endregion
	}
}
