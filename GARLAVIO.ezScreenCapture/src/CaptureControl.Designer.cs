using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GARLAVIO.ezScreenCapture
{
	public partial class CaptureControl
	{
		#region Constructor

		public CaptureControl()
		{
			license = LicenseManager.Validate(typeof(CaptureControl), this);

			timer = new System.Windows.Forms.Timer();
			timer.Tick += new EventHandler(timer_Tick);
			Wait = 145;
			CaptureType = CaptureTypes.Region;
		}

		#endregion

		#region Key Event handling

		/// <summary>
		/// Escape ends the region capture without a new image.
		/// </summary>
		private void ScreenCanvas_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Escape)
				return;

			IsMouseButtonDown = false;
			ScreenCanvas.Close();
			ScreenCanvas.Dispose();
			GraphicsLib.ShowTaskBar();
			CheckAutoHide();

			if (imageCapturedEndedHandler != null)
				imageCapturedEndedHandler(this, new EventArgs());
		}

		#endregion
	}
}
