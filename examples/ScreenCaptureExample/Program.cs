/*
 * A WinForms harness for CaptureControl: its buttons pick FullScreen or Region and call Capture,
 * and ImageCaptured shows the result in a zooming PictureBox. Grey filters the control's own Image
 * and then shows it again, and Save writes capture.png to the working directory.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using GARLAVIO.ezScreenCapture;

namespace GARLAVIO.Examples
{
	/// <summary>
	/// A form that captures the whole screen or a dragged region, turns the image grey and saves it.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form();
			form.Text = "ezScreenCapture example";
			form.ClientSize = new System.Drawing.Size(480, 320);
			PictureBox picture = new PictureBox();
			picture.Dock = DockStyle.Fill;
			picture.SizeMode = PictureBoxSizeMode.Zoom;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Top;
			buttons.Height = 32;
			// The Fill control is added before the Top panel, so the panel is docked first and
			// takes its 32 pixels while the picture fills the rest.
			form.Controls.Add(picture);
			form.Controls.Add(buttons);

			// The form goes to the control, and the tests show a parent passed this way is hidden
			// during a capture and shown again afterwards.
			CaptureControl capture = new CaptureControl(form);
			capture.ImageCaptured += delegate { Console.WriteLine("ImageCaptured " + capture.Image.Size); picture.Image = capture.Image; };
			capture.ImageCapturedEnded += delegate { Console.WriteLine("ImageCapturedEnded"); };

			AddButton(buttons, "Whole screen", delegate { capture.CaptureType = CaptureTypes.FullScreen; capture.Capture(); });
			AddButton(buttons, "Region", delegate { capture.CaptureType = CaptureTypes.Region; capture.Capture(); });
			// Assigning Image again and calling Refresh makes the PictureBox redraw the filtered
			// bitmap.
			AddButton(buttons, "Grey", delegate { capture.GrayScale(); picture.Image = capture.Image; picture.Refresh(); });
			AddButton(buttons, "Save", delegate
			{
				capture.SaveImage("capture.png", ImageFormat.Png);
				Console.WriteLine("saved capture.png");
			});
			Application.Run(form);
		}

		static void AddButton(Control parent, string text, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += click;
			parent.Controls.Add(button);
		}
	}
}
