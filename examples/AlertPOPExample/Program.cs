/*
 * Builds a single PopupWindow, logs each event it raises to the console, and shows three pop-ups
 * once the form first appears. The settings are properties of that one PopupWindow, so each Show
 * call takes the values set just before it, and any value not reset carries over to later pop-ups.
 * The Show button reuses whatever settings were left by the last pop-up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GARLAVIO.AlertPOP;

namespace GARLAVIO.Examples
{
	/// <summary>
	/// Shows a few pop-ups and writes each event they raise to the console.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			PopupWindow popup = new PopupWindow();
			popup.TitleKey = "title key";
			popup.MsgKey = "message key";
			popup.Closed += delegate(object sender, APEventArgs e) { Console.WriteLine("Closed " + e.Id); };
			popup.Click += delegate(object sender, APEventArgs e) { Console.WriteLine("Click " + e.Id); };
			popup.TitleClicked += delegate(object sender, APEventClickArgs e) { Console.WriteLine("TitleClicked " + e.Id + " " + e.Key); };
			popup.MessageClicked += delegate(object sender, APEventClickArgs e) { Console.WriteLine("MessageClicked " + e.Id + " " + e.Key); };
			popup.CloseButtonClicked += delegate(object sender, APEventClickArgs e) { Console.WriteLine("CloseButtonClicked " + e.Id); };
			popup.MouseEnter += delegate { Console.WriteLine("MouseEnter"); };
			popup.MouseLeave += delegate { Console.WriteLine("MouseLeave"); };
			popup.MouseDown += delegate(object sender, MouseEventArgs e) { Console.WriteLine("MouseDown " + e.Location); };
			popup.MouseUp += delegate(object sender, MouseEventArgs e) { Console.WriteLine("MouseUp " + e.Location); };
			// With a message rectangle of width W, the frame covers X+1 through X+W-2, because
			// DrawRectangle spans width + 1 pixels. That leaves a 1-pixel margin on every side.
			popup.Paint += delegate(object sender, APPaintEventArgs e)
			{
				// custom drawing: a frame inside the message area (not logged, it paints often)
				e.Graphics.DrawRectangle(Pens.Orange, e.MessageRectangle.X + 1, e.MessageRectangle.Y + 1, e.MessageRectangle.Width - 3, e.MessageRectangle.Height - 3);
			};

			Form form = new Form();
			form.Text = "AlertPOP example";
			Button show = new Button();
			show.Text = "Show";
			show.Dock = DockStyle.Top;
			// This shows a pop-up with the settings left from the third pop-up, close button
			// included.
			show.Click += delegate { popup.Show(); };
			form.Controls.Add(show);
			form.Shown += delegate
			{
				popup.TitleMessage = "Plain";
				popup.Message = "Stays until it is clicked.";
				popup.Show("plain");

				popup.TitleMessage = "Wait time";
				popup.Message = "Fades away after 5 seconds.";
				// WaitTime is set back to 0 further down so that the third pop-up does not inherit
				// these 5 seconds.
				popup.WaitTime = 5;
				popup.Show("wait time");

				// CloseButton belongs to the PopupWindow: it serves all of its pop-ups from now on
				popup.TitleMessage = "Close button";
				popup.Message = "Closes from its button.";
				popup.WaitTime = 0;
				popup.CloseButton = true;
				popup.TitleBackColor2 = Color.White;
				popup.Show("close button");
			};
			// Run blocks until the form closes, and the pop-ups and their handlers run on this STA
			// thread.
			Application.Run(form);
		}
	}
}
