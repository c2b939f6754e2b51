/*
 * Replaces a form's system border with a 26-pixel bar across its top. The bar shows the form's
 * text and minimize, maximize and close buttons, lets the user drag the form by the bar or its
 * background, and lets them resize it from the right and bottom edges. The constructor does all of
 * the setup: it hides the form border, hooks mouse handlers on the form, builds the buttons, and
 * keeps them right-aligned on every form resize. Dragging and resizing share one pressed flag and
 * one press point, which the down and up handlers set. The form's cursor, chosen while no button
 * is pressed, decides whether a press drags the form or resizes it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Mimera.Common.Installation.Forms.Layout
{
	/// <summary>
	/// The bar is a Panel placed at (0,0) inside the form itself and kept as wide as the form.
	/// </summary>
	public class Border : Panel
	{
		#region controls

		/// <summary>
		/// Shows the form's Text as read once at construction; it also serves as a drag handle, and
		/// double-clicking it toggles maximize.
		/// </summary>
		protected Label Title = new Label();
		/// <summary>
		/// Each button is 34 pixels wide and as tall as the bar, laid right to left as close,
		/// maximize, minimize.
		/// </summary>
		protected PictureBox MinimizePictureBox = new PictureBox();
		protected PictureBox MaximizePictureBox = new PictureBox();
		protected PictureBox ClosePictureBox = new PictureBox();


		#endregion

		#region private memebers

		private readonly Form _frm;
		private readonly bool _centeredTitle;
		/// <summary>
		/// Set by a press on the form or on a drag control and cleared on release; the press point
		/// is in the pressed control's own coordinates.
		/// </summary>
		private bool _mouseisdown;
		private Point _mousedownLocation;
		private bool _backgroundmoveable;
		/// <summary>
		/// Chosen by the hit test while no button is down, so it stays fixed for the whole of one
		/// press.
		/// </summary>
		private ResizeType _rsType = ResizeType.None;
		private bool _resizeable;

		#endregion

		#region Managing borders
		/// <summary>
		/// Replaces the border of the form with a custom title bar.
		/// </summary>
		/// <param name="frm">Form instance</param>
		/// <param name="backcolor">back color</param>
		/// <param name="textcolor">fore color of the text</param>
		/// <param name="backgroundMoveable">whether the form can be moved by dragging its background</param>
		/// <param name="resizeable">whether the form can be resized by dragging its edges</param>
		/// <param name="centeredTitle">whether the title text is centered</param>
		/// <param name="minimize">whether the minimize button is shown</param>
		/// <param name="maximize">whether the maximize button is shown</param>
		/// <param name="close">whether the close button is enabled</param>
		public Border(Form frm, Color backcolor, Color textcolor, bool backgroundMoveable = true, bool resizeable = true, bool centeredTitle = true, bool minimize = true, bool maximize = true, bool close = true )
		{
			// Checked first because the property setters below hook handlers on _frm and would
			// throw NullReferenceException on null.
			if (frm == null)
				throw new System.ArgumentNullException("frm", "Form parameter not specified.");
			_frm = frm;
			_frm.FormBorderStyle = FormBorderStyle.None;
			// Moveable is set before Resizeable, so the move handler is attached first and runs
			// before the resize handler on each form MouseMove.
			BackgroundMoveable = backgroundMoveable;
			Resizeable = resizeable;
			
			InitializeComponent(backcolor, textcolor);

			AddFormMoveableControls(this, Title);

			// Keeps the buttons flush right: on a 400-pixel form, close sits at x 366, maximize at
			// 332 and minimize at 298, and the title gets width 297. Setting Width also raises the
			// bar's SizeChanged, which re-places the title.
			frm.SizeChanged += (sender, e) =>
			{
				Width = frm.Width;
				ClosePictureBox.Location = new Point(Width - ClosePictureBox.Width, 0);
				MaximizePictureBox.Location = new Point(Width - MaximizePictureBox.Width*2, 0);
				MinimizePictureBox.Location = new Point(Width - MinimizePictureBox.Width*3, 0);
				Title.Width = MinimizePictureBox.Left - 1;
				frm.Refresh();
			};

			// Width and height are reduced by one because DrawRectangle covers Width+1 by Height+1
			// pixels, so the frame lands on the last visible column and row. Title's BackColor is
			// never set, so it follows the bar's color once Title is in the bar.
			frm.Paint += (sender, e) =>
			{
				using (var pen = new Pen(Title.BackColor))
				e.Graphics.DrawRectangle(pen,
					new Rectangle
					{
						X = 0,
						Y = 0,
						Width = frm.Width - 1,
						Height = frm.Height - 1
					});
			};

			Controls.Add(Title);
			Controls.Add(MinimizePictureBox);
			Controls.Add(MaximizePictureBox);
			Controls.Add(ClosePictureBox);

			// The bar is added to the form only after its children are in place; BringToFront at
			// the end puts it above the form's other controls.
			frm.Controls.Add(this);

			// Matches the icon to the form's current state, since the form may already be
			// maximized.
			MaximizePictureBox.Image = _frm.WindowState == FormWindowState.Maximized
				? BorderResource.button_maximized
				: BorderResource.button_maximize;
			// Minimize and maximize are hidden when turned off. Close stays visible but disabled,
			// and a disabled PictureBox gets no mouse input, so it neither highlights nor closes
			// the form.
			MinimizePictureBox.Enabled = minimize;
			MaximizePictureBox.Enabled = maximize;

			MinimizePictureBox.Visible = minimize;
			MaximizePictureBox.Visible = maximize;

			ClosePictureBox.Enabled = close;

			_centeredTitle = centeredTitle;
			// Runs once the bar has its final size; BorderSizeChanged repeats it on every later
			// resize.
			PositionTitleText();
			BringToFront();
		}

		private void PositionTitleText()
		{
			// Integer halves: on a 400 by 26 bar, a 100 by 13 label is centred at (150, 7);
			// uncentred it sits at (0, 7).
			Title.Location = _centeredTitle ? new Point(Size.Width/2 - Title.Width/2, Size.Height /2 - Title.Height/2) : new Point(0, Size.Height / 2 - Title.Height / 2);
		}

		/// <summary>
		/// A write is dropped unless it exceeds the minimum width, so a Right drag can't shrink the
		/// form to 142 pixels or less.
		/// </summary>
		private int BorderWidth
		{
			get { return _frm.Width; }
			set
			{
				if (value > Miniumsize.Width)
				{
					_frm.Width = value;
				}   
			}
		}

		
		private int BorderHeight
		{
			get { return _frm.Height; }
			set
			{
				if (value > Miniumsize.Height)
				{
					_frm.Height = value;
				}
			}
		}

		/// <summary>
		/// The minimum is 40 plus three button widths across and twice the bar height down; with
		/// 34-pixel buttons and a 26-pixel bar, that is 142 by 52.
		/// </summary>
		private Size Miniumsize
		{
			get { return new Size(40 + (MinimizePictureBox.Width * 3), Height * 2); }
		}

		#endregion

		#region init

		/// <summary>
		/// Must run after _frm is set, since it reads the form's width, font and text.
		/// </summary>
		private void InitializeComponent(Color backcolor, Color textcolor)
		{
			// Border Info
			BackColor = backcolor;
			Size = new Size( _frm.Width, 26);
			Location = new Point(0, 0);


			// Close
			ClosePictureBox.BackColor = Color.Transparent;
			ClosePictureBox.Image = BorderResource.button_close;
			ClosePictureBox.Size = new Size(34, Height);
			ClosePictureBox.Location = new Point(Width - ClosePictureBox.Width, 0);
			ClosePictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
			ClosePictureBox.MouseLeave += ClosePictureBoxMouseLeave;
			ClosePictureBox.MouseClick += ClosePictureBoxMouseClick;
			ClosePictureBox.MouseMove += ClosePictureBoxMouseMove;
			ClosePictureBox.MouseDown += ClosePictureBoxMouseDown;
			ClosePictureBox.MouseUp += ClosePictureBoxMouseUp;

            
            // Minimize
            MinimizePictureBox.BackColor = Color.Transparent;
			MinimizePictureBox.Image = BorderResource.button_minimize;
			MinimizePictureBox.Size = new Size(34, Height);
			MinimizePictureBox.Location = new Point(Width - MinimizePictureBox.Width*3, 0);
			MinimizePictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
			MinimizePictureBox.MouseLeave += MinimizePictureBoxMouseLeave;
			MinimizePictureBox.MouseClick += MinimizePictureBoxMouseClick;
			MinimizePictureBox.MouseMove += MinimizePictureBoxMouseMove;
			MinimizePictureBox.MouseDown += MinimizePictureBoxMouseDown;
			MinimizePictureBox.MouseUp += MinimizePictureBoxMouseUp;

			// Maximize
			MaximizePictureBox.BackColor = Color.Transparent;
			MaximizePictureBox.Image = BorderResource.button_maximize;
			MaximizePictureBox.Size = new Size(34, Height);
			MaximizePictureBox.Location = new Point(Width - MaximizePictureBox.Width*2, 0);
			MaximizePictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
			MaximizePictureBox.MouseLeave += MaximizePictureBoxMouseLeave;
			MaximizePictureBox.MouseClick += MaximizePictureBoxMouseClick;
			MaximizePictureBox.MouseMove += MaximizePictureBoxMouseMove;
			MaximizePictureBox.MouseDown += MaximizePictureBoxMouseDown;
			MaximizePictureBox.MouseUp += MaximizePictureBoxMouseUp;

			// Form Text
			Title.AutoSize = true;
			Title.Font = _frm.Font;
			Title.ForeColor = textcolor;
			Title.Location = new Point(0, 0);
			Title.Size = new Size(100, 13);
			Title.Text = _frm.Text;
			Title.TextAlign = ContentAlignment.MiddleCenter;
			Title.DoubleClick += TitleDoubleClick;
			DoubleClick += BorderDoubleClick;
			SizeChanged += BorderSizeChanged;

			_frm.MouseDown+= _frm_MouseDown;
			_frm.MouseUp+= _frm_MouseUp;


		}

		#endregion

		#region form_mouse_events

		public bool BackgroundMoveable
		{
			get { return _backgroundmoveable; }
			set
			{
                // Removing the handler before adding it keeps it attached only once when true is
                // set again.
                _backgroundmoveable = value;
                if (value)
				{
                    try
                    {
                        _frm.MouseMove -= _frm_MouseMove;
                    }
                    catch{}
                    _frm.MouseMove += _frm_MouseMove;
				}
				else
				{
					_frm.MouseMove -= _frm_MouseMove;
				}
			}
		}

        /// <summary>
        /// Each control gets its own down, move, up and enter handlers. Offsets are taken in that
        /// control's coordinates, which stays consistent while one press stays on one control.
        /// </summary>
        public void AddFormMoveableControls(params System.Windows.Forms.Control[] control)
        {
            foreach (var c in control)
            {
                c.MouseDown+=_frm_MouseDown;
                c.MouseMove+=_frm_MouseMove;
                c.MouseUp += _frm_MouseUp;
                // Moves over the bar never reach the form's resize handler, so a sizing cursor
                // left from an edge is reset here; else a press on the bar would not drag.
                c.MouseEnter += (s, e) => { _frm.Cursor = Cursors.Default; _rsType = ResizeType.None; };
            }
        }


		private void _frm_MouseUp(object sender, MouseEventArgs e)
		{
			_mouseisdown = false;
		}

		/// <summary>
		/// The same press point serves as the anchor for a drag and for a resize.
		/// </summary>
		private void _frm_MouseDown(object sender, MouseEventArgs e)
		{
			_mouseisdown = true;
			_mousedownLocation = e.Location;
		}

		private void _frm_MouseMove(object sender, MouseEventArgs e)
		{
			// A non-default cursor means the press began on a resize edge, so this move is left to
			// the resize handler.
			if (_mouseisdown && _frm.Cursor == Cursors.Default)
			{
				// The anchor is not updated: the form moves with the pointer, so the press point
				// keeps its client position. For a press at (50,10) and a move to (55,12), the
				// form shifts 5 right and 2 down.
				_frm.Top += e.Y - _mousedownLocation.Y;
				_frm.Left += e.X - _mousedownLocation.X;
			}
		}

		/// <summary>
		/// Which form edge a press is dragging; None lets the press drag the form instead.
		/// </summary>
		private enum ResizeType
		{
			None,
			Right,
			Bottom,
			BottomRight
		}

        public bool Resizeable
		{
			get { return _resizeable; }
			set
			{
                _resizeable = value;
                if (value)
				{
                    // Same remove-then-add pattern as BackgroundMoveable, so this handler is never
                    // attached twice.
                    try
                    {
                        _frm.MouseMove -= _frm_MouseMoveDuringResize;
                    }
                    catch { }
                    _frm.MouseMove += _frm_MouseMoveDuringResize;
				}
				else
				{
                    try
                    {
                        _frm.MouseMove -= _frm_MouseMoveDuringResize;
                    }
                    catch { }
                }
			}
		}

		/// <summary>
		/// While pressed, this resizes along the chosen edge. Otherwise, in the Normal window state
		/// only, it hit-tests the pointer to set the cursor and the edge.
		/// </summary>
		private void _frm_MouseMoveDuringResize(object sender, MouseEventArgs e)
		{	
			if (_mouseisdown)
			{
				switch (_rsType)
				{
					case ResizeType.None:
						break;
					// The anchor follows the pointer so each move adds only its own step. With the
					// anchor at 300 and the pointer at 310, the width grows by 10. The anchor
					// moves even when the minimum rejects the width.
					case ResizeType.Right:
						BorderWidth += e.X - _mousedownLocation.X;
						_mousedownLocation.X = e.X;
						break;
					// Each axis is checked on its own: one that would fall below the minimum keeps
					// its current size while the other still follows the pointer.
					case ResizeType.BottomRight:
						var newWidth =_frm.Width + (e.X - _mousedownLocation.X);
						var newHeight = _frm.Height + ( e.Y - _mousedownLocation.Y);
						if (newHeight < Miniumsize.Height)
							newHeight = _frm.Height;
						if (newWidth < Miniumsize.Width)
							newWidth = _frm.Width;
						_frm.Size = new Size(newWidth, newHeight);
						_mousedownLocation = e.Location;
						break;
					case ResizeType.Bottom:
						BorderHeight += e.Y - _mousedownLocation.Y;
						_mousedownLocation.Y = e.Y;
						break;
				}
			}
            else if (_frm.WindowState == FormWindowState.Normal)
			{
				// A band 5 pixels wide at the bottom gives Bottom, and the right band gives Right
				// below the bar or BottomRight near the bottom. On a 400 by 300 form, (200,297)
				// gives Bottom and (398,100) gives Right. Other points below the bar reset to
				// None.
				if (e.X < BorderWidth - 5)
				{
					if (e.Y > BorderHeight - 5)
					{
						_frm.Cursor = Cursors.SizeNS;
						_rsType = ResizeType.Bottom;
					}
					else if (e.Y > Height)
					{
						_frm.Cursor = Cursors.Default;
						_rsType = ResizeType.None;
					}

				}
				else if (e.Y < BorderHeight - 5 && e.Y > Height)
				{
					_frm.Cursor = Cursors.SizeWE;
					_rsType = ResizeType.Right;
				}
				else if (e.Y > BorderHeight - 5)
				{
					_frm.Cursor = Cursors.SizeNWSE;
					_rsType = ResizeType.BottomRight;
				}
			}
		}

		#endregion

		#region minimize_maximize_close

		private void ClosePictureBoxMouseLeave(object sender, System.EventArgs e)
		{
			HandlePictureBoxMouseLeaveEvent(ClosePictureBox);
		}

		private void ClosePictureBoxMouseMove(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseMoveEvent(ClosePictureBox);
		}

		private void ClosePictureBoxMouseDown(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseDownEvent(ClosePictureBox);
		}

		private void ClosePictureBoxMouseUp(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseUpEvent(ClosePictureBox);
		}

		/// <summary>
		/// Closing is reached only while the button is enabled, because a disabled PictureBox
		/// raises no click.
		/// </summary>
		private void ClosePictureBoxMouseClick(object sender, MouseEventArgs e)
		{
	        _frm.Close();
	    }

		private void MinimizePictureBoxMouseLeave(object sender, System.EventArgs e)
		{
			HandlePictureBoxMouseLeaveEvent(MinimizePictureBox);
		}

		private void MinimizePictureBoxMouseMove(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseMoveEvent(MinimizePictureBox);
		}

		private void MinimizePictureBoxMouseDown(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseDownEvent(MinimizePictureBox);
		}

		private void MinimizePictureBoxMouseUp(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseUpEvent(MinimizePictureBox);
		}

		private void MinimizePictureBoxMouseClick(object sender, MouseEventArgs e)
		{
			_frm.WindowState = FormWindowState.Minimized;
		}

		private void MaximizePictureBoxMouseLeave(object sender, System.EventArgs e)
		{
			HandlePictureBoxMouseLeaveEvent(MaximizePictureBox);
		}

		private void MaximizePictureBoxMouseMove(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseMoveEvent(MaximizePictureBox);
		}

		private void MaximizePictureBoxMouseDown(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseDownEvent(MaximizePictureBox);
		}

		private void MaximizePictureBoxMouseUp(object sender, MouseEventArgs e)
		{
			HandlePictureBoxMouseUpEvent(MaximizePictureBox);
		}

		private void MaximizePictureBoxMouseClick(object sender, MouseEventArgs e)
		{
			// Toggles between Maximized and Normal, then swaps the icon to match the new state.
			_frm.WindowState = (_frm.WindowState == FormWindowState.Maximized) ? FormWindowState.Normal : FormWindowState.Maximized;
			MaximizePictureBox.Image = _frm.WindowState == FormWindowState.Maximized
				? BorderResource.button_maximized
				: BorderResource.button_maximize;
		}


		private void TitleDoubleClick(object sender, System.EventArgs e)
		{
			HandleDoubleClickEvent();
		}

		/// <summary>
		/// A double-click on the bar's empty area acts the same as one on the title.
		/// </summary>
		private void BorderDoubleClick(object sender, System.EventArgs e)
		{
			HandleDoubleClickEvent();
		}

		private void BorderSizeChanged(object sender, System.EventArgs e)
		{
			PositionTitleText();
		}

		/// <summary>
		/// The hover color shows only for enabled buttons; a pressed button switches to
		/// HoverBackColor.
		/// </summary>
		private static void HandlePictureBoxMouseMoveEvent(PictureBox pictureBox)
		{
			if (!pictureBox.Enabled) return;
            pictureBox.BackColor = Colors.SelectedBackColor;
		}

		private static void HandlePictureBoxMouseDownEvent(PictureBox pictureBox)
		{
			if (!pictureBox.Enabled) return;
			pictureBox.BackColor = Colors.HoverBackColor;
		}

		/// <summary>
		/// Release and leave clear the highlight without checking Enabled.
		/// </summary>
		private static void HandlePictureBoxMouseUpEvent(PictureBox pictureBox)
		{
			pictureBox.BackColor = Color.Transparent;
		}

		private static void HandlePictureBoxMouseLeaveEvent(PictureBox pictureBox)
		{
			pictureBox.BackColor = Color.Transparent;
		}

		private void HandleDoubleClickEvent()
		{
			if (_frm == null) return;

			// A maximized form is restored. A normal form is maximized only when the maximize
			// button is enabled, so hiding maximize also blocks maximize by double-click. A
			// minimized form keeps its state.
			if (_frm.WindowState == FormWindowState.Maximized)
				_frm.WindowState = FormWindowState.Normal;
			else if (MaximizePictureBox.Enabled && _frm.WindowState == FormWindowState.Normal)
				_frm.WindowState = FormWindowState.Maximized;
			MaximizePictureBox.Image = _frm.WindowState == FormWindowState.Maximized
				? BorderResource.button_maximized
				: BorderResource.button_maximize;
			_frm.Show();
            
		}
		#endregion
	}
	#region Resources

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	// This class was auto-generated by the StronglyTypedResourceBuilder
	// class via a tool like ResGen or Visual Studio.
	// To add or remove a member, edit your .ResX file then rerun ResGen
	// with the /str option, or rebuild your VS project.
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class BorderResource
	{
		/// <summary>
		/// Created on the first read of ResourceManager and reused after that.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;

		/// <summary>
		/// Stays null unless Culture is set; GetObject then uses the current UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance",
			"CA1811:AvoidUncalledPrivateCode")]
		internal BorderResource()
		{
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(
						"Mimera.Common.Installation.Layout.BorderResource", typeof (BorderResource).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Bitmap.
		/// </summary>
		internal static System.Drawing.Bitmap button_close
		{
			get
			{
				// Each image getter looks up its resource by name through the shared manager and
				// casts the result to Bitmap.
				object obj = ResourceManager.GetObject("button_close", resourceCulture);
				return ((System.Drawing.Bitmap) (obj));
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Bitmap.
		/// </summary>
		internal static System.Drawing.Bitmap button_maximize
		{
			get
			{
				object obj = ResourceManager.GetObject("button_maximize", resourceCulture);
				return ((System.Drawing.Bitmap) (obj));
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Bitmap.
		/// </summary>
		internal static System.Drawing.Bitmap button_maximized
		{
			get
			{
				object obj = ResourceManager.GetObject("button_maximized", resourceCulture);
				return ((System.Drawing.Bitmap) (obj));
			}
		}

		/// <summary>
		///   Looks up a localized resource of type System.Drawing.Bitmap.
		/// </summary>
		internal static System.Drawing.Bitmap button_minimize
		{
			get
			{
				object obj = ResourceManager.GetObject("button_minimize", resourceCulture);
				return ((System.Drawing.Bitmap) (obj));
			}
		}
	}

	#endregion 
}
