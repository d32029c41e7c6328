/*
 * Provides a transparent overlay that fills its parent, draws selection handles and border lines,
 * and turns mouse drags on them into resize requests. Eight 7×7 picture-box handles sit at the
 * corners and edge midpoints, and four MyHighlightPanel borders each run between a pair of corner
 * handles. A press on any handle or border saves the start point in this panel's client
 * coordinates, sets the resizing flag and the ResizeRequestType, and raises
 * MyHighlightControlMouseDown. Later moves over a handle while the flag is set raise
 * AllResizeEvent. Top and left handles and borders mark the drag as Location, and bottom and right
 * ones mark it as WidthHeight.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VallaTor 
{
	public class MyHighlightControl : Panel
	{
		/// <summary>
		/// Backing delegate for AllResizeEvent. It is invoked from the three move handlers and from
		/// the borders' ResizeEvent, and set to null in Dispose.
		/// </summary>
		private MouseEventHandler _resize;
		/// <summary>
		/// Backing delegate for MyHighlightControlMouseDown, invoked by both mouse-down handlers
		/// with coordinates already converted to this panel's client space.
		/// </summary>
		private MouseEventHandler _mouseDown;

		/// <summary>
		/// This handle and the next two, on the bottom and right edges, start WidthHeight drags;
		/// the other five start Location drags. Every handle is 7×7 and is positioned in
		/// MyHighlightControl_Resize.
		/// </summary>
		private PictureBox _bottomMiddlePic = new PictureBox();
		private PictureBox _bottomRightPic = new PictureBox();
		private PictureBox _rightMiddlePic = new PictureBox();
		private PictureBox _rightTopPic = new PictureBox();
		private PictureBox _topMiddlePic = new PictureBox();
		private PictureBox _leftTopPic = new PictureBox();
		private PictureBox _leftMiddlePic = new PictureBox();
		private PictureBox _leftBottomPic = new PictureBox();
		
		/// <summary>
		/// Border lines. Top and left start Location drags, right and bottom start WidthHeight
		/// drags, and all four forward their ResizeEvent through Highlight_ResizeEvent.
		/// </summary>
		private MyHighlightPanel _topHighlight;
		private MyHighlightPanel _leftHighlight;
		private MyHighlightPanel _rightHighlight;
		private MyHighlightPanel _bottomHighlight;

		/// <summary>
		/// Press point in this panel's client coordinates, saved at mouse-down. NSPic_MouseMove
		/// reuses xLoc and WEPic_MouseMove reuses yLoc to hold one axis fixed during edge drags.
		/// </summary>
		private int xLoc = 0;
		private int yLoc = 0;

		/// <summary>
		/// Set by a handle or border mouse-down, and cleared by mouse-up, enter or leave on a
		/// handle. The move handlers report nothing while it is false.
		/// </summary>
		private bool resizing = false;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Raised when the resize is request
		/// </summary>
		public event MouseEventHandler AllResizeEvent
		{
			add { _resize += value; }
			remove { _resize -= value; }
		}

		/// <summary>
		/// Raised when a resize handle or border line is pressed
		/// </summary>
		public event MouseEventHandler MyHighlightControlMouseDown
		{
			add { _mouseDown += value; }
			remove { _mouseDown -= value; }
		}

		/// <summary>
		/// Kind of drag chosen by the last mouse-down and exposed through ResizeRequestType. It
		/// stays WidthHeight until the first press.
		/// </summary>
		private ResizeType _resizeType = ResizeType.WidthHeight;
 
		public MyHighlightControl()
		{
			this.BorderStyle =BorderStyle.None;
			this.Padding=new Padding(4,4,4,4);
			// Fills the parent, so the handles are placed from this panel's own size in
			// MyHighlightControl_Resize.
			this.Dock =DockStyle.Fill;
			this.Name="panel1";
			this.BackColor=Color.Transparent;
			


			// Handle positions depend on this panel's size, so they are recomputed on every Resize
			// instead of being set here.
			this.Resize+=new EventHandler(MyHighlightControl_Resize);
			// Each handle gets the same image and size, a cursor matching its drag direction, and
			// a mouse-down handler that picks the ResizeType. Its move handler decides which axes
			// follow the cursor: NS handles keep X fixed, WE handles keep Y fixed, and corner
			// handles follow both.
			_bottomMiddlePic.Image = CommonComponents.Properties.Resources.resize_box;
			_bottomMiddlePic.Size = new Size(7,7);
			_bottomMiddlePic.Cursor = Cursors.SizeNS;
			_bottomMiddlePic.MouseDown+=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_bottomMiddlePic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_bottomMiddlePic.MouseMove+= new MouseEventHandler(NSPic_MouseMove);
			_bottomMiddlePic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_bottomMiddlePic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_bottomRightPic.Image = CommonComponents.Properties.Resources.resize_box;
			_bottomRightPic.Size = new Size(7,7);
			_bottomRightPic.Cursor = Cursors.SizeNWSE;
			_bottomRightPic.MouseDown+=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_bottomRightPic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_bottomRightPic.MouseMove+= new MouseEventHandler(AllPic_MouseMove);
			_bottomRightPic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_bottomRightPic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_rightMiddlePic.Image = CommonComponents.Properties.Resources.resize_box;
			_rightMiddlePic.Size = new Size(7,7);
			_rightMiddlePic.Cursor = Cursors.SizeWE;
			_rightMiddlePic.MouseDown+=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_rightMiddlePic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_rightMiddlePic.MouseMove+= new MouseEventHandler(WEPic_MouseMove);
			_rightMiddlePic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_rightMiddlePic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_rightTopPic.Image = CommonComponents.Properties.Resources.resize_box;
			_rightTopPic.Size = new Size(7,7);
			_rightTopPic.Cursor = Cursors.SizeNESW;
			_rightTopPic.MouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);
			_rightTopPic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_rightTopPic.MouseMove+= new MouseEventHandler(AllPic_MouseMove);
			_rightTopPic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_rightTopPic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_topMiddlePic.Image = CommonComponents.Properties.Resources.resize_box;
			_topMiddlePic.Size = new Size(7,7);
			_topMiddlePic.Cursor = Cursors.SizeNS;
			_topMiddlePic.MouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);
			_topMiddlePic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_topMiddlePic.MouseMove+= new MouseEventHandler(NSPic_MouseMove);
			_topMiddlePic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_topMiddlePic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_leftTopPic.Image = CommonComponents.Properties.Resources.resize_box;
			_leftTopPic.Size = new Size(7,7);
			_leftTopPic.Cursor = Cursors.SizeNWSE;
			_leftTopPic.MouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftTopPic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_leftTopPic.MouseMove+= new MouseEventHandler(AllPic_MouseMove);
			_leftTopPic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_leftTopPic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_leftMiddlePic.Image = CommonComponents.Properties.Resources.resize_box;
			_leftMiddlePic.Size = new Size(7,7);
			_leftMiddlePic.Cursor = Cursors.SizeWE;
			_leftMiddlePic.MouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftMiddlePic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_leftMiddlePic.MouseMove+= new MouseEventHandler(WEPic_MouseMove);
			_leftMiddlePic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_leftMiddlePic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			_leftBottomPic.Image = CommonComponents.Properties.Resources.resize_box;
			_leftBottomPic.Size = new Size(7,7);
			_leftBottomPic.Cursor = Cursors.SizeNESW;
			_leftBottomPic.MouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftBottomPic.MouseUp+=new MouseEventHandler(Pic_MouseUp);
			_leftBottomPic.MouseMove+= new MouseEventHandler(AllPic_MouseMove);
			_leftBottomPic.MouseLeave+=new EventHandler(Pic_MouseLeave);
			_leftBottomPic.MouseEnter+=new EventHandler(Pic_MouseEnter);

			// Each border is built with the two corner handles at its ends. The right and bottom
			// borders share the bottom-right handle, and the top and left borders share the
			// top-left one.
			_topHighlight = new MyHighlightPanel(PanelType.Horizontal,_leftTopPic,_rightTopPic);
			_topHighlight.ResizeEvent +=new MouseEventHandler(Highlight_ResizeEvent);
			_topHighlight.MyHighlightPanelMouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);

			_leftHighlight = new MyHighlightPanel(PanelType.Vertical,_leftTopPic,_leftBottomPic);
			_leftHighlight.ResizeEvent +=new MouseEventHandler(Highlight_ResizeEvent);
			_leftHighlight.MyHighlightPanelMouseDown+=new MouseEventHandler(MouseDown_ResizeLocation);

			_rightHighlight = new MyHighlightPanel(PanelType.Vertical,_rightTopPic, _bottomRightPic);
			_rightHighlight.ResizeEvent+=new MouseEventHandler(Highlight_ResizeEvent);
			_rightHighlight.MyHighlightPanelMouseDown+=new MouseEventHandler(MouseDown_ResizeWidthHeight);

			_bottomHighlight = new MyHighlightPanel(PanelType.Horizontal,_leftBottomPic,_bottomRightPic);
			_bottomHighlight.ResizeEvent +=new MouseEventHandler(Highlight_ResizeEvent);
			_bottomHighlight.MyHighlightPanelMouseDown+=new MouseEventHandler(MouseDown_ResizeWidthHeight);

			// Handles are added before the borders. Earlier children in Controls are drawn on top,
			// so the handles sit above the borders wherever they overlap.
			Controls.Add(_bottomMiddlePic);
			Controls.Add(_bottomRightPic);
			Controls.Add(_rightMiddlePic);
			Controls.Add(_rightTopPic);
			Controls.Add(_topMiddlePic);
			Controls.Add(_leftTopPic);
			Controls.Add(_leftMiddlePic);
			Controls.Add(_leftBottomPic);
			Controls.Add(_topHighlight);
			Controls.Add(_leftHighlight);
			Controls.Add(_rightHighlight);
			Controls.Add(_bottomHighlight);
		}

		private delegate void SetDisposeObject(IDisposable value);

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();

			// Removing with freshly created delegates works because delegates for the same method
			// on the same instance compare equal. This unhooking and the explicit disposal of the
			// four borders run whether or not disposing is true. The handles are left to
			// base.Dispose, which disposes child controls when disposing is true.
			this.Resize-=new EventHandler(MyHighlightControl_Resize);
			_bottomMiddlePic.MouseDown-=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_bottomMiddlePic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_bottomMiddlePic.MouseMove-= new MouseEventHandler(NSPic_MouseMove);
			_bottomMiddlePic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_bottomMiddlePic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_bottomRightPic.MouseDown-=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_bottomRightPic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_bottomRightPic.MouseMove-= new MouseEventHandler(AllPic_MouseMove);
			_bottomRightPic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_bottomRightPic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_rightMiddlePic.MouseDown-=new MouseEventHandler(MouseDown_ResizeWidthHeight);
			_rightMiddlePic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_rightMiddlePic.MouseMove-= new MouseEventHandler(WEPic_MouseMove);
			_rightMiddlePic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_rightMiddlePic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_rightTopPic.MouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);
			_rightTopPic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_rightTopPic.MouseMove-= new MouseEventHandler(AllPic_MouseMove);
			_rightTopPic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_rightTopPic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_topMiddlePic.MouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);
			_topMiddlePic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_topMiddlePic.MouseMove-= new MouseEventHandler(NSPic_MouseMove);
			_topMiddlePic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_topMiddlePic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_leftTopPic.MouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftTopPic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_leftTopPic.MouseMove-= new MouseEventHandler(AllPic_MouseMove);
			_leftTopPic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_leftTopPic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_leftMiddlePic.MouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftMiddlePic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_leftMiddlePic.MouseMove-= new MouseEventHandler(WEPic_MouseMove);
			_leftMiddlePic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_leftMiddlePic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_leftBottomPic.MouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);
			_leftBottomPic.MouseUp-=new MouseEventHandler(Pic_MouseUp);
			_leftBottomPic.MouseMove-= new MouseEventHandler(AllPic_MouseMove);
			_leftBottomPic.MouseLeave-=new EventHandler(Pic_MouseLeave);
			_leftBottomPic.MouseEnter-=new EventHandler(Pic_MouseEnter);

			_topHighlight.ResizeEvent -=new MouseEventHandler(Highlight_ResizeEvent);
			_topHighlight.MyHighlightPanelMouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);

			_leftHighlight.ResizeEvent -=new MouseEventHandler(Highlight_ResizeEvent);
			_leftHighlight.MyHighlightPanelMouseDown-=new MouseEventHandler(MouseDown_ResizeLocation);

			_rightHighlight.ResizeEvent-=new MouseEventHandler(Highlight_ResizeEvent);
			_rightHighlight.MyHighlightPanelMouseDown-=new MouseEventHandler(MouseDown_ResizeWidthHeight);

			_bottomHighlight.ResizeEvent -=new MouseEventHandler(Highlight_ResizeEvent);
			_bottomHighlight.MyHighlightPanelMouseDown-=new MouseEventHandler(MouseDown_ResizeWidthHeight);

			_topHighlight.Dispose();
			_leftHighlight.Dispose();
			_rightHighlight.Dispose();
			_bottomHighlight.Dispose();

            // Clearing both backing delegates drops this control's references to outside
            // subscribers, so none of them is called after disposal.
            _resize = null;
            _mouseDown = null;
			base.Dispose(disposing);
		}

		private void DisposeObject(IDisposable item)
		{
        	item.Dispose();
		}



		/// <summary>
		/// Starts a drag that is to change width and height. The event's own X and Y are relative
		/// to the pressed handle or border, so the cursor's screen position is converted to this
		/// panel's client coordinates instead. Subscribers then see one coordinate space whichever
		/// child was pressed. The sender passed on is the pressed child, not this panel.
		/// </summary>
		private void MouseDown_ResizeWidthHeight(object sender, MouseEventArgs e)
		{
			Point loc = this.PointToClient(Cursor.Position);
			MouseEventArgs args =new MouseEventArgs(e.Button, e.Clicks, loc.X,loc.Y, e.Delta);
			resizing = true;
			xLoc = loc.X;
			yLoc = loc.Y;
			_resizeType=ResizeType.WidthHeight;
			if(_mouseDown!=null)_mouseDown(sender,args);
		}

		/// <summary>
		/// Works like MouseDown_ResizeWidthHeight, except that ResizeRequestType becomes Location.
		/// It is wired to the top and left borders, the top-middle and left-middle handles, and the
		/// top-left, top-right and bottom-left corners.
		/// </summary>
		private void MouseDown_ResizeLocation(object sender, MouseEventArgs e)
		{
			Point loc = this.PointToClient(Cursor.Position);
			MouseEventArgs args =new MouseEventArgs(e.Button, e.Clicks, loc.X,loc.Y, e.Delta);
			resizing = true;
			xLoc = loc.X;
			yLoc = loc.Y;
			_resizeType=ResizeType.Location;
			if(_mouseDown!=null)_mouseDown(sender,args);
		}

		/// <summary>
		/// Passes a border's ResizeEvent on unchanged, with the border as sender and whatever
		/// coordinates the border supplied.
		/// </summary>
		private void Highlight_ResizeEvent(object sender, MouseEventArgs e)
		{
			if(_resize!=null)_resize(sender,e);
		}

		/// <summary>
		/// Entering or leaving a handle ends any drag in progress, the same as releasing the
		/// button. After that, moves over a handle raise nothing until a new press.
		/// </summary>
		private void Pic_MouseEnter(object sender, EventArgs e)
		{
			resizing = false;
		}

		private void Pic_MouseLeave(object sender, EventArgs e)
		{
			resizing = false;
		}

		/// <summary>
		/// Corner handles: both coordinates follow the cursor. For example, with this panel's
		/// client origin at screen (200,100) and the cursor at (260,150), the event carries
		/// (60,50).
		/// </summary>
		private void AllPic_MouseMove(object sender, MouseEventArgs e)
		{
			if(resizing == true)
			{
				Point loc = this.PointToClient(Cursor.Position);
				MouseEventArgs args =new MouseEventArgs(e.Button, e.Clicks, loc.X,loc.Y, e.Delta);
				if(_resize!=null)_resize(sender,args);				
			}
		}

		/// <summary>
		/// Top-middle and bottom-middle handles: X is replaced by the saved xLoc, so only vertical
		/// motion reaches subscribers. Pressed at (50,0) and moved to (58,-12), the event carries
		/// (50,-12).
		/// </summary>
		private void NSPic_MouseMove(object sender, MouseEventArgs e)
		{
			if(resizing == true)
			{
				Point loc = this.PointToClient(Cursor.Position);
				MouseEventArgs args =new MouseEventArgs(e.Button, e.Clicks, xLoc, loc.Y, e.Delta);
				if(_resize!=null)_resize(sender,args);		
			}
		}

		/// <summary>
		/// Left-middle and right-middle handles: Y is replaced by the saved yLoc, so only
		/// horizontal motion reaches subscribers. Pressed at (0,30) and moved to (-15,34), the
		/// event carries (-15,30).
		/// </summary>
		private void WEPic_MouseMove(object sender, MouseEventArgs e)
		{
			if(resizing == true)
			{
				Point loc = this.PointToClient(Cursor.Position);
				MouseEventArgs args =new MouseEventArgs(e.Button, e.Clicks, loc.X, yLoc, e.Delta);
				if(_resize!=null)_resize(sender,args);		
			}
		}

		private void Pic_MouseUp(object sender, MouseEventArgs e)
		{
			resizing = false;
		}

		/// <summary>
		/// Places each handle against its edge or corner using this panel's size and integer
		/// division. For a 100×60 panel, bottom middle goes to (50-3, 60-7) = (47,53), bottom right
		/// goes to (93,53) and right middle goes to (93, 30-3) = (93,27). Right middle and left
		/// bottom use the bottom-middle handle's height, which gives the same result only while
		/// every handle is 7×7.
		/// </summary>
		private void MyHighlightControl_Resize(object sender, EventArgs e)
		{
			_bottomMiddlePic.Location = new Point(this.Width/2-_bottomMiddlePic.Width/2, this.Height-_bottomMiddlePic.Height);
			_bottomRightPic.Location = new Point(this.Width-_bottomRightPic.Width, this.Height-_bottomRightPic.Height);
			_rightMiddlePic.Location = new Point(this.Width-_rightMiddlePic.Width, this.Height/2-_bottomMiddlePic.Height/2);
			_rightTopPic.Location = new Point(this.Width-_rightTopPic.Width, 0);
			_topMiddlePic.Location = new Point(this.Width/2-_topMiddlePic.Width/2, 0);
			_leftTopPic.Location = new Point(0,0);
			_leftMiddlePic.Location = new Point(0, this.Height/2-_leftMiddlePic.Height/2);
			_leftBottomPic.Location = new Point(0, this.Height-_bottomMiddlePic.Height);
		}

		/// <summary>
		/// Shows or hides the handles and borders for the chosen style, and a value matching none
		/// of the four branches changes nothing. Every branch except DotsAndLines also calls
		/// EnableResizeCursor(false) on the four borders. DotsAndLines leaves that setting as it
		/// was.
		/// </summary>
		public void ChangeHighlightStyle(HighlightStyle style)
		{
			if(style == HighlightStyle.DotsOnly)
			{
				_bottomMiddlePic.Visible = true;
				_bottomRightPic.Visible = true;
				_rightMiddlePic.Visible = true;
				_rightTopPic.Visible = true;
				_topMiddlePic.Visible = true;
				_leftTopPic.Visible = true;
				_leftMiddlePic.Visible = true;
				_leftBottomPic.Visible = true;
				_topHighlight.Visible = false;
				_leftHighlight.Visible = false;
				_rightHighlight.Visible = false;
				_bottomHighlight.Visible = false;

				_topHighlight.EnableResizeCursor(false);
				_leftHighlight.EnableResizeCursor(false);
				_rightHighlight.EnableResizeCursor(false);
				_bottomHighlight.EnableResizeCursor(false);
			}
			if(style == HighlightStyle.DotsAndLines)
			{
				_bottomMiddlePic.Visible = true;
				_bottomRightPic.Visible = true;
				_rightMiddlePic.Visible = true;
				_rightTopPic.Visible = true;
				_topMiddlePic.Visible = true;
				_leftTopPic.Visible = true;
				_leftMiddlePic.Visible = true;
				_leftBottomPic.Visible = true;
				_topHighlight.Visible = true;
				_leftHighlight.Visible = true;
				_rightHighlight.Visible = true;
				_bottomHighlight.Visible = true;
			}
			if(style == HighlightStyle.LinesOnly)
			{
				_bottomMiddlePic.Visible = false;
				_bottomRightPic.Visible = false;
				_rightMiddlePic.Visible = false;
				_rightTopPic.Visible = false;
				_topMiddlePic.Visible = false;
				_leftTopPic.Visible = false;
				_leftMiddlePic.Visible = false;
				_leftBottomPic.Visible = false;
				_topHighlight.Visible = true;
				_leftHighlight.Visible = true;
				_rightHighlight.Visible = true;
				_bottomHighlight.Visible = true;

				_topHighlight.EnableResizeCursor(false);
				_leftHighlight.EnableResizeCursor(false);
				_rightHighlight.EnableResizeCursor(false);
				_bottomHighlight.EnableResizeCursor(false);
			}
			if(style == HighlightStyle.None)
			{
				_bottomMiddlePic.Visible = false;
				_bottomRightPic.Visible = false;
				_rightMiddlePic.Visible = false;
				_rightTopPic.Visible = false;
				_topMiddlePic.Visible = false;
				_leftTopPic.Visible = false;
				_leftMiddlePic.Visible = false;
				_leftBottomPic.Visible = false;
				_topHighlight.Visible = false;
				_leftHighlight.Visible = false;
				_rightHighlight.Visible = false;
				_bottomHighlight.Visible = false;

				_topHighlight.EnableResizeCursor(false);
				_leftHighlight.EnableResizeCursor(false);
				_rightHighlight.EnableResizeCursor(false);
				_bottomHighlight.EnableResizeCursor(false);
			}
		}
		/// <summary>
		/// Kind of the most recent drag. It is set at mouse-down and not reset on mouse-up, so it
		/// can still be read after the drag ends.
		/// </summary>
		public ResizeType ResizeRequestType
		{
			get{return _resizeType;}
		}
	}
}
