using System;
using System.Drawing;

namespace GARLAVIO.AlertPOP
{
	/// <summary>
	/// Supplement the Paint Event data.
	/// </summary>
	public class APPaintEventArgs 
	{
		private object _id;
		private Graphics _graphics;
		private Rectangle _clipRect;
		private Rectangle _titleRect;
		private Rectangle _msgRect;

		public APPaintEventArgs(object id, Graphics graphics, Rectangle rect, Rectangle titleRect, Rectangle msgRect)
		{
			_id = id;
			_graphics = graphics;
			_clipRect = rect;
			_titleRect = titleRect;
			_msgRect = msgRect;
		}
		/// <summary>
		/// Get the current window id
		/// </summary>
		/// <value>Type : object</value>
		public object Id
		{
			get{return _id;}
		}
		/// <summary>
		/// Get the current drawing surface (graphics type)
		/// Can do some drawing using this Graphics object...
		/// </summary>
		/// <value>Type : System.Drawing.Graphics</value>
		public Graphics Graphics
		{
			get{return _graphics;}
		}
		/// <summary>
		/// Get the rectangle area of the content area of the window
		/// </summary>
		/// <value>Type : System.Drawing.Rectangle</value>
		public Rectangle ClipRectangle
		{
			get{return _clipRect;}
		}
		/// <summary>
		/// Get the Rectangle area of the Title part of the window
		/// </summary>
		/// <value>Type : System.Drawing.Rectangle</value>
		public Rectangle TitleRectangle
		{
			get{return _titleRect;}
		}
		/// <summary>
		/// Get the System.Drawing.Rectangle area of the Message part of the window
		/// </summary>
		/// <value>Type : System.Drawing.Rectangle</value>
		public Rectangle MessageRectangle
		{
			get{return _msgRect;}
		}
	}
}
