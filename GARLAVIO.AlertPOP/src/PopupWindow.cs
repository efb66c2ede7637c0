/*
 * Implements a designer-friendly component that shows stacked popup notification windows, each an
 * IMPOPForm that takes its look and behaviour from this component's properties at the moment Show
 * is called. Show waits for every open form to report that its processing is complete, then builds
 * a new form, copies every property onto it, hooks its mouse, paint and close events and adds it
 * to a list that the component and all its forms share. Mouse handlers on the forms decide whether
 * a press or release means the close button, the title or the message body, raise the matching
 * component event and close the form unless the handler sets Handled. A single ForceFormClose
 * flag, set whenever a close starts and cleared by Show, stops the hover calls on the forms once a
 * close is under way.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using GARLAVIO.AlertPOP.License;
using GARLAVIO.AlertPOP.Native;

namespace GARLAVIO.AlertPOP
{
    /// <summary>
    /// Component that holds the popup settings and creates a new window for every Show call. Its
    /// properties are copied onto the form only inside Show, so changing them later affects only
    /// popups shown afterwards, not ones already on screen.
    /// </summary>
    [DesignTimeVisible(true),
    ComVisible(false),
    ToolboxBitmap(typeof(PopupWindow)),
    LicenseProvider(typeof(GARLAVIOLicenseProvider)),
    ToolboxItem(true)]
    public class PopupWindow : System.ComponentModel.Component
    {

        #region Internal Code (not important)

        /// <summary>
        /// Form created by the most recent Show. It stays null until the first Show, so Visible
        /// returns false and Close does nothing before then.
        /// </summary>
        private IMPOPForm IMPOP;
        /// <summary>
        /// Every form shown and not yet removed by Close with an id, oldest first. The same list
        /// object is handed to each form, and Show locks its SyncRoot both while waiting on the
        /// list and while adding to it.
        /// </summary>
        private System.Collections.ArrayList IMFormList = new ArrayList();
        private ImageList _imageList;
        /// <summary>
        /// Result of LicenseManager.Validate in the constructor; its key is checked before the OS
        /// version is read.
        /// </summary>
        private System.ComponentModel.License license = null;
        private Color _messageAreaBackColor1 = System.Drawing.Color.White;
        private Color _messageAreaBackColor2 = System.Drawing.Color.White;
        private Color _titleAreaBackColor1 = System.Drawing.Color.SkyBlue;
        private Color _titleAreaBackColor2 = System.Drawing.Color.SkyBlue;
        private string _message;
        private string _title;
        /// <summary>
        /// -1 is the default index for both image indexes and is passed to the form unchanged.
        /// </summary>
        private int _msgImageIndex = -1;
        private int _titleImageIndex = -1;
        private int _waitTime = 0;
        private Image _msgImage = null;
        private Image _titleImage = null;
        private Image _backgroundImage = null;

        private ImageAlignment _msgImageAlignment = ImageAlignment.Left;
        private ImageAlignment _titleImageAlignment = ImageAlignment.Left;
        private LinearGradientMode _msgGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
        private LinearGradientMode _titleGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
        private Font _msgFont = new Font("Microsoft Sans Serif", 8.25F);
        private Font _titleFont = new Font("Microsoft Sans Serif", 8.25F);
        private Color _borderColor = System.Drawing.Color.Black;
        private System.Windows.Forms.Border3DStyle _borderStyle = System.Windows.Forms.Border3DStyle.Flat;
        private bool _closeButton = false;

        private Color _msgForeColor = Color.Black;
        private Color _titleForeColor = Color.Black;

        private Cursor _titleCursor = Cursors.Default;
        private Cursor _msgCursor = Cursors.Default;
        /// <summary>
        /// User data that Show copies onto the form and the mouse-down handler returns in the
        /// TitleClicked or MessageClicked arguments.
        /// </summary>
        private object _msgKey = null;
        private object _titleKey = null;
        /// <summary>
        /// Shared by all forms of this component: true once any close has started, which makes the
        /// mouse-move and hover handlers skip MHover; Show sets it back to false.
        /// </summary>
        private bool ForceFormClose = false;
        private bool _topMost = false;
        /// <summary>
        /// Written only by GetOS from the OS major version; the default of true remains if the
        /// constructor returns before GetOS runs.
        /// </summary>
        private bool _canOSLock = true;

        #endregion

        #region Events

        /// <summary>
        /// Raised by IMPOP_Closed after the closed form has been disposed, with the component as
        /// sender and the form's Id in the arguments.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the PopupWindow window is closed.")]
        public event APEventHandler Closed;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse hovers over the PopupWindow window.")]
        public event System.EventHandler MouseHover;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse enters the PopupWindow window.")]
        public event System.EventHandler MouseEnter;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse leaves the PopupWindow window.")]
        public event System.EventHandler MouseLeave;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse button is released.")]
        public event MouseEventHandler MouseUp;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse button is pressed.")]
        public event MouseEventHandler MouseDown;

        [System.ComponentModel.Category("Mouse"), System.ComponentModel.Description("Occurs when the mouse moves over Popup window.")]
        public event MouseEventHandler MouseMove;

        /// <summary>
        /// Raised on a mouse press (any button) inside a form's title area, with the form's Id and
        /// TitleKey; the form closes with a fade unless a handler sets Handled.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the mouse clicks on the title area of the PopupWindow window.")]
        public event APEventClickHandler TitleClicked;

        /// <summary>
        /// Raised on a mouse press (any button) inside the message area, with the form's Id and
        /// MsgKey; the form closes with a fade unless a handler sets Handled.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the mouse clicks on the message body area of the PopupWindow window.")]
        public event APEventClickHandler MessageClicked;

        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the mouse clicks the PopupWindow window.")]
        public event APEventHandler Click;

        /// <summary>
        /// Raised when the left button is released over the close button, and only when CloseButton
        /// is true; leaving Handled false closes that form with a fade.
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the close button is clicked.")]
        public event APEventClickHandler CloseButtonClicked;

        /// <summary>
        /// Unlike the other events, the sender is the form being painted rather than this
        /// component.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Custom paint event.")]
        public event APEventOnPaint Paint;

        #endregion

        #region Properties

        /// <summary>
        /// Copied onto each form at Show and returned to MessageClicked handlers, so different
        /// popups can carry different keys.
        /// </summary>
        [System.ComponentModel.Browsable(false),
        System.ComponentModel.Category("Data"),
        System.ComponentModel.Description("User defined data storage")]
        public object MsgKey
        {
            get { return _msgKey; }
            set { _msgKey = value; }
        }

        [System.ComponentModel.Browsable(false),
        System.ComponentModel.Category("Data"),
        System.ComponentModel.Description("User defined data storage")]
        public object TitleKey
        {
            get { return _titleKey; }
            set { _titleKey = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Cursor to show when hoving in the message body area")]
        public Cursor MsgCursor
        {
            get { return _msgCursor; }
            set { _msgCursor = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Cursor to show when hoving in the title area")]
        public Cursor TitleCursor
        {
            get { return _titleCursor; }
            set { _titleCursor = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.DefaultValue(false),
        System.ComponentModel.Description("Display a close button")]
        public bool CloseButton
        {
            get { return _closeButton; }
            set { _closeButton = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Font color of message body window")]
        public Color MsgForeColor
        {
            get { return _msgForeColor; }
            set { _msgForeColor = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Font color of title window")]
        public Color TitleForeColor
        {
            get { return _titleForeColor; }
            set { _titleForeColor = value; }
        }


        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Style of border to draw"),
        System.ComponentModel.DefaultValue(System.Windows.Forms.Border3DStyle.Flat)]
        public System.Windows.Forms.Border3DStyle BorderStyle
        {
            get { return _borderStyle; }
            set { _borderStyle = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Color to use when drawing a border")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(null),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Background image to use, if set will not use gradient properties")]
        public Image BackgroundImage
        {
            get { return _backgroundImage; }
            set { _backgroundImage = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Font to use for message text")]
        public Font MsgFont
        {
            get { return _msgFont; }
            set { _msgFont = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Font to use for title text")]
        public Font TitleFont
        {
            get { return _titleFont; }
            set { _titleFont = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(LinearGradientMode.Vertical),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Directiont to draw gradient in message body window")]
        public LinearGradientMode MsgGradientDirection
        {
            get { return _msgGradientDirection; }
            set { _msgGradientDirection = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(LinearGradientMode.Vertical),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Directiont to draw gradient in title window")]
        public LinearGradientMode TitleGradientDirection
        {
            get { return _titleGradientDirection; }
            set { _titleGradientDirection = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.DefaultValue(ImageAlignment.Left),
        System.ComponentModel.Description("Location of image within the message body window")]
        public ImageAlignment MsgImageAlignment
        {
            get { return _msgImageAlignment; }
            set { _msgImageAlignment = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(ImageAlignment.Left),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Location of image within the title window")]
        public ImageAlignment TitleImageAlignment
        {
            get { return _titleImageAlignment; }
            set { _titleImageAlignment = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(null),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Image to display in the message body")]
        public Image MsgImage
        {
            get { return _msgImage; }
            set { _msgImage = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(-1),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Image to display from assigned ImageList")]
        public int MsgImageIndex
        {
            get { return _msgImageIndex; }
            set { _msgImageIndex = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(null),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Image to display in the title area")]
        public Image TitleImage
        {
            get { return _titleImage; }
            set { _titleImage = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(-1),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Image to display from assigned ImageList")]
        public int TitleImageIndex
        {
            get { return _titleImageIndex; }
            set { _titleImageIndex = value; }
        }

        [System.ComponentModel.Category("Behavior"),
        System.ComponentModel.DefaultValue(0),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Time to wait in seconds before fading out.  Value of 0, infinite wait")]
        public int WaitTime
        {
            get { return _waitTime; }
            set { _waitTime = value; }
        }

        [System.ComponentModel.Category("Behavior"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Gets value indicating whether PopupWindow is visible")]
        public bool Visible
        {
            // Reflects only the most recently shown form; earlier popups that are still open are
            // not taken into account.
            get
            {
                if (IMPOP == null)
                    return false;
                else
                    return IMPOP.IsVisible;
            }
        }

        [System.ComponentModel.Category("Behavior"),
        System.ComponentModel.DefaultValue(false),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Gets value indicating whether PopupWindow will stay on top of all other windows.")]
        public bool TopMost
        {
            get { return _topMost; }
            set { _topMost = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Background gradient start color for message area of window")]
        public Color MsgBackColor1
        {
            get { return _messageAreaBackColor1; }
            set { _messageAreaBackColor1 = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Background gradient ending color for message area of window")]
        public Color MsgBackColor2
        {
            get { return _messageAreaBackColor2; }
            set { _messageAreaBackColor2 = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Background gradient starting color for title area of window")]
        public Color TitleBackColor1
        {
            get { return _titleAreaBackColor1; }
            set { _titleAreaBackColor1 = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Background gradient ending color for title area of window")]
        public Color TitleBackColor2
        {
            get { return _titleAreaBackColor2; }
            set { _titleAreaBackColor2 = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Message to display in the body portion of the window.")]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Message to display in the title portion of the window.")]
        public string TitleMessage
        {
            get { return _title; }
            set { _title = value; }
        }

        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(null),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Assign images to an ImageList.")]
        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// LicenseManager.Validate throws a LicenseException when no valid license is granted, so
        /// construction can fail right here.
        /// </summary>
        public PopupWindow()
        {
            license = LicenseManager.Validate(typeof(PopupWindow), this);
            // A key that lowercases to "invalid" ends the constructor early, so GetOS is skipped.
            if (license.LicenseKey.ToLower() == "invalid")
                return;

            this.GetOS();
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Category("Behavior"),
        System.ComponentModel.Description("True when cursor is in the title of any AlertPOP window")]
        public bool IsCursorInTitle()
        {
            // Checks the forms in list order and stops at the first hit. TitleRect is in client
            // coordinates, so it is converted to screen coordinates before it is compared with
            // Cursor.Position.
            foreach (IMPOPForm IM in IMFormList)
            {
                if (IM.RectangleToScreen(IM.TitleRect).Contains(Cursor.Position))
                    return true;
            }

            return false;
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Category("Behavior"),
        System.ComponentModel.Description("True when cursor is in the message area of any AlertPOP window")]
        public bool IsCursorInMessage()
        {
            foreach (IMPOPForm IM in IMFormList)
            {
                // Same test as IsCursorInTitle, but against each form's MessageRect.
                if (IM.RectangleToScreen(IM.MessageRect).Contains(Cursor.Position))
                    return true;
            }

            return false;
        }

        [System.ComponentModel.Browsable(true),
        System.ComponentModel.Category("Behavior"),
        System.ComponentModel.Description("Id of AlertPOP window under cursor, or null/Nothing")]
        public object GetWindowIdUnderCursor()
        {
            foreach (IMPOPForm IM in IMFormList)
            {
                // Bounds of a top-level form are screen coordinates, so they can be compared with
                // Cursor.Position directly. Where forms overlap, the oldest one in the list wins.
                if (IM.Bounds.Contains(Cursor.Position))
                    return IM.Id;
            }
            return null;
        }

        public void Close(bool fade)
        {
            if (IMPOP != null)
            {
                // Closes the newest form in the list, or IMPOP itself if the list is empty. Only
                // one window closes per call, and the list entry is not removed here.
                if (this.IMFormList.Count > 0)
                {
                    ((IMPOPForm)IMFormList[IMFormList.Count - 1]).Close(fade);
                }
                else
                    IMPOP.Close(fade);

                // Set after the close request so that later mouse events stop calling MHover.
                ForceFormClose = true;
            }
        }

        /// <summary>
        /// Closes the PopupWindow window of a specific Id value.
        /// </summary>
        /// <param name="fade">Causes the window to fade off the screen.</param>
        public void Close(bool fade, object id)
        {
            if (IMPOP == null)
                return;

            IMPOPForm _po = null;
            // Walks the list from newest to oldest and stops at the first Id that matches, so with
            // duplicate ids only the latest window is closed.
            for (int i = IMFormList.Count - 1; i > -1; i--)
            {
                _po = IMFormList[i] as IMPOPForm;
                // Uses Equals, so the id must match in type as well as value: after Show("a"),
                // Close(true, "a") matches because string equality compares content, but an id of
                // a different type does not match.
                if (_po != null && _po.Id.Equals(id))
                {
                    _po.Close(fade);
                    // Unlike Close(fade), this overload also removes the form from the shared
                    // list, so later Show calls no longer wait on it.
                    IMFormList.Remove(_po);
                    ForceFormClose = true;
                    break;
                }
            }
        }

        public void Show()
        {
            // Each call gets a fresh Guid string as its id, so the caller cannot close it by id
            // unless it reads the id back from an event argument or GetWindowIdUnderCursor.
            this.Show(System.Guid.NewGuid().ToString());
        }

        private void GetOS()
        {
            // A major version of 5 or higher sets the flag to true; anything lower sets it to
            // false.
            if (Environment.OSVersion.Version.Major >= 5)
                _canOSLock = true;
            else
                _canOSLock = false;
        }

        public void Show(object id)
        {
            //wait until the open windows have finished processing
            lock (IMFormList.SyncRoot)
            {
                // Index-based loop because the inner wait pumps messages, and handlers run during
                // that pumping can change the list.
                int i = 0;
                try
                {
                    while (i < IMFormList.Count)
                    {
                        // Spins with Application.DoEvents, so the calling thread keeps processing
                        // queued window messages while each earlier form finishes, instead of
                        // blocking.
                        while (!((IMPOPForm)IMFormList[i]).WindowProcessingCompleted)
                            Application.DoEvents();

                        i += 1;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the wait is rethrown as ArgumentOutOfRangeException with
                    // the original as inner exception; for example, if a handler run by DoEvents
                    // removes an entry, IMFormList[i] can point past the end.
                    throw new ArgumentOutOfRangeException("To many windows open", ex);
                }
            }

            //show this message
            IMPOP = new IMPOPForm();
            // Bounds of the screen that holds the new form, used to park it before it is shown.
            Rectangle r = System.Windows.Forms.Screen.GetBounds(IMPOP);
            // Moves the form to a 0x0 size at the screen's width and bottom; on a 1920x1080 screen
            // at the origin this puts it at (1920, 1080), just past the lower-right corner.
            Win32.MoveWindow(IMPOP.Handle.ToInt32(), r.Width, r.Bottom, 0, 0, false);
            // Every form is wired to this component's handlers, so one component serves the events
            // of all its popups.
            IMPOP.MouseHover += new EventHandler(this.IMPOP_MouseHover);
            IMPOP.MouseEnter += new EventHandler(this.IMPOP_MouseEnter);
            IMPOP.MouseLeave += new EventHandler(this.IMPOP_MouseLeave);
            IMPOP.Click += new EventHandler(this.IMPOP_Click);
            IMPOP.MouseDown += new MouseEventHandler(this.IMPOP_MouseDown);
            IMPOP.MouseUp += new MouseEventHandler(this.IMPOP_MouseUp);
            IMPOP.MouseMove += new MouseEventHandler(this.IMPOP_MouseMove);
            IMPOP.Closed += new EventHandler(this.IMPOP_Closed);
            IMPOP.Paint += new System.Windows.Forms.PaintEventHandler(this.CustomPaint);

            // Snapshot of the current settings; this is the only place they reach the form.
            IMPOP.BorderColor = this.BorderColor;
            IMPOP.BorderStyle = this.BorderStyle;
            IMPOP.Message = this.Message;
            IMPOP.MsgBC1 = this.MsgBackColor1;
            IMPOP.MsgBC2 = this.MsgBackColor2;
            IMPOP.MsgFont = this.MsgFont;
            IMPOP.MsgForeColor = this.MsgForeColor;
            IMPOP.MsgGradientDir = this.MsgGradientDirection;
            IMPOP.MsgImage = this.MsgImage;
            IMPOP.MsgImageIndex = this.MsgImageIndex;
            IMPOP.MsgImageAlign = this.MsgImageAlignment;
            IMPOP.MsgKey = this.MsgKey;
            IMPOP.TitleKey = this.TitleKey;
            IMPOP.TitleBC1 = this.TitleBackColor1;
            IMPOP.TitleBC2 = this.TitleBackColor2;
            IMPOP.TitleFont = this.TitleFont;
            IMPOP.TitleForeColor = this.TitleForeColor;
            IMPOP.TitleGradientDir = this.TitleGradientDirection;
            IMPOP.TitleImage = this.TitleImage;
            IMPOP.TitleImageIndex = this.TitleImageIndex;
            IMPOP.TitleImageAlign = this.TitleImageAlignment;
            IMPOP.TitleMessage = this.TitleMessage;
            IMPOP.BackgroundImage = this.BackgroundImage;
            IMPOP.ImageList = this.ImageList;
            IMPOP.CloseButton = this.CloseButton;
            IMPOP.WaitTime = this.WaitTime;
            IMPOP.IsTopMost = this.TopMost;
            // The id that Close(fade, id), GetWindowIdUnderCursor and all event arguments use for
            // this window.
            IMPOP.Id = id;

            // Cleared before the form joins the shared list and before ShowMessage runs.
            IMPOP.RHandler.Clear();
            //add this to the im form list
            lock (IMFormList.SyncRoot)
            {
                IMFormList.Add(IMPOP);
                // The form gets a reference to the same list, not a copy, so it sees every form
                // this component has shown.
                IMPOP.IMFormList = IMFormList;
            }

            // Cleared only after the form is fully set up, so hover handling works again for the
            // new popup.
            ForceFormClose = false;
            // Called last, after the events are hooked and the properties are copied, so the form
            // is shown with its final settings.
            IMPOP.ShowMessage();
        }


        #endregion

        #region Methods used internally

        private void CustomPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // If no Paint handler is attached, the form's own drawing is left alone and no extra
            // argument object is created.
            if (Paint == null)
                return;

            IMPOPForm _im = (IMPOPForm)sender;
            // Passes the form's title and message rectangles along with the graphics, so a handler
            // can draw into either area.
            APPaintEventArgs _e = new APPaintEventArgs(_im.Id, e.Graphics, e.ClipRectangle, _im.TitleRect, _im.MessageRect);
            Paint(_im, _e);
        }

        private void IMPOP_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;
            string _clicked = null;

            if (MouseMove != null)
                MouseMove(this, e);

            // Hover handling is skipped once any close has begun, because the flag is shared
            // across forms.
            if (!ForceFormClose)
                _im.MHover();

            // When the close button is enabled, the form takes focus on every mouse move.
            if (CloseButton == true)
                _im.Focus();

            // Over the close button, the cursor is reset to the default and the button is redrawn
            // as Normal, and the method returns before the area cursors are set.
            if (CloseButton == true && _im.InboundControl(e.X, e.Y, "button"))
            {
                _im.Cursor = Cursors.Default;
                System.Drawing.Graphics g = _im.CreateGraphics();
                _im.DrawButton(g, System.Windows.Forms.ButtonState.Normal);
                g.Dispose();
                return;
            }
            else if (CloseButton == true)
            {
                //close button IS enabled, and mouse is NOT inbound
                System.Drawing.Graphics g = _im.CreateGraphics();
                // Outside the button, it is redrawn as Inactive on every move, which undoes the
                // Normal or Pushed look once the pointer leaves.
                _im.DrawButton(g, System.Windows.Forms.ButtonState.Inactive);
                g.Dispose();
            }

            // Inbound reports "title" or "body" for the area under the pointer, and the cursor is
            // set from TitleCursor or MsgCursor; any other result leaves the cursor unchanged.
            if (_im.Inbound(e.X, e.Y, out _clicked))
            {
                if (_clicked == "title")
                    _im.Cursor = TitleCursor;
                else if (_clicked == "body")
                    _im.Cursor = MsgCursor;
            }
        }

        private void IMPOP_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;

            // Forwarded with the component as sender, before any close-button handling.
            if (this.MouseUp != null)
                MouseUp(this, e);

            //figure out if they have close button for sure
            if (CloseButton == true && _im.InboundControl(e.X, e.Y, "button") &&
                e.Button == MouseButtons.Left)
            {
                // Arguments carry only the form's Id; there is no key for the close button.
                APEventClickArgs _a = new APEventClickArgs(_im.Id);
                if (CloseButtonClicked != null)
                {
                    CloseButtonClicked(this, _a);
                    // A handler that sets Handled keeps the window open; control then falls
                    // through to redraw the button as Inactive.
                    if (!_a.Handled)
                        //close
                    {
                        ForceFormClose = true;
                        _im.Close(true);
                        return;
                    }
                }
                else
                    //close
                {
                    ForceFormClose = true;
                    _im.Close(true);
                    return;
                }
            }

            // Reached on every release that did not close the form, restoring the button's idle
            // look after a press drew it Pushed.
            if (CloseButton == true)
            {
                System.Drawing.Graphics g;
                g = _im.CreateGraphics();
                _im.DrawButton(g, System.Windows.Forms.ButtonState.Inactive);
                g.Dispose();
            }
        }

        private void IMPOP_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Raised before the hit test, so it fires even when the press lands on the close
            // button.
            if (MouseDown != null)
                MouseDown(this, e);

            IMPOPForm _im = (IMPOPForm)sender;
            string _clicked = null;

            // A left press on the close button only draws it Pushed and returns; the click itself
            // is handled on mouse up.
            if (CloseButton == true && _im.InboundControl(e.X, e.Y, "button") &&
                e.Button == MouseButtons.Left)
            {
                System.Drawing.Graphics g;
                g = _im.CreateGraphics();
                _im.DrawButton(g, System.Windows.Forms.ButtonState.Pushed);
                g.Dispose();
                return;
            }

            // The return value is ignored; _clicked stays null when the press is outside both the
            // title and the message area.
            _im.Inbound(e.X, e.Y, out _clicked);
            APEventClickArgs _e;

            // Unlike the close button, the title and body branches accept any mouse button.
            if (_clicked != null && _clicked == "title")
            {
                if (TitleClicked != null)
                {
                    _e = new APEventClickArgs(_im.Id, _im.TitleKey);
                    TitleClicked(this, _e);
                    // Setting Handled in TitleClicked is the only way to keep a window open after
                    // a title press.
                    if (!_e.Handled && _im != null)
                    {
                        ForceFormClose = true;
                        _im.Close(true);
                    }
                }
                else
                {
                    ForceFormClose = true;
                    _im.Close(true);
                }
            }

            else if (_clicked != null && _clicked == "body")
            {
                // Same rule as the title branch, but with MessageClicked and the form's MsgKey.
                if (MessageClicked != null)
                {
                    _e = new APEventClickArgs(_im.Id, _im.MsgKey);
                    MessageClicked(this, _e);
                    if (!_e.Handled && _im != null)
                    {
                        ForceFormClose = true;
                        _im.Close(true);
                    }
                }
                else
                {
                    ForceFormClose = true;
                    _im.Close(true);
                }
            }
            else if (!CloseButton)
            {
                // Outside both areas, a press closes the window only when there is no close
                // button; with a close button, such presses are ignored.
                ForceFormClose = true;
                _im.Close(true);
            }
        }

        internal void IMPOP_MouseHover(object sender, System.EventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;

            // Skipped after a close has started, for the same reason as in IMPOP_MouseMove.
            if (!ForceFormClose)
                _im.MHover();

            if (MouseHover != null)
                MouseHover(this, new EventArgs());
        }

        internal void IMPOP_MouseLeave(object sender, System.EventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;

            // MLeave is called even during a close, unlike MHover.
            _im.MLeave();

            if (MouseLeave != null)
                MouseLeave(this, new EventArgs());
        }

        internal void IMPOP_MouseEnter(object sender, System.EventArgs e)
        {
            if (MouseEnter != null)
                MouseEnter(this, new EventArgs());
        }

        internal void IMPOP_Click(object sender, System.EventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;
            // Click arguments carry only the form's Id, with no title or message key.
            if (Click != null)
            {
                APEventArgs _e = new APEventArgs(_im.Id);
                Click(this, _e);
            }
        }

        internal void IMPOP_Closed(object sender, System.EventArgs e)
        {
            IMPOPForm _im = (IMPOPForm)sender;
            // The Id is read before the form is disposed, so it can still be passed to the Closed
            // event afterwards.
            object id = _im.Id;
            if (_im != null)
                _im.Dispose();

            if (Closed != null)
            {
                APEventArgs _e = new APEventArgs(id);
                Closed(this, _e);
            }
        }

        #endregion

        /// <summary>
        /// Nested inside PopupWindow, so code outside the class refers to these delegates as
        /// PopupWindow.APEventClickHandler and so on.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public delegate void APEventClickHandler(object sender, APEventClickArgs e);

        [System.ComponentModel.Browsable(false)]
        public delegate void APEventHandler(object sender, APEventArgs e);

        [System.ComponentModel.Browsable(false)]
        public delegate void APEventOnPaint(object sender, APPaintEventArgs e);

    }

}
