/*
 * A one-pixel-thick panel that draws a grey dotted line and follows two PictureBox anchors. The
 * constructor fixes its thin dimension and subscribes to both anchors' Move events, so each anchor
 * move runs Anchor_Move, which places the panel from the first anchor and sizes it from the
 * second. Paint then draws the dotted line along its top or left edge. Dispose removes those
 * subscriptions, and EnableResizeCursor switches the cursor to a drag cue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VallaTor
{
    public class MyHighlightPanel : Panel
    {
        /// <summary>
        /// Picks which dimension is one pixel, which edge is painted and which anchor coordinate
        /// gives the length.
        /// </summary>
        private PanelType _type;
        /// <summary>
        /// The first anchor gives the panel's location and the second its length; the panel stays
        /// subscribed to both anchors' Move events until Dispose.
        /// </summary>
        private PictureBox _firstAnchor;
        private PictureBox _secondAnchor;

        public event MouseEventHandler ResizeEvent = null;
        public event MouseEventHandler MyHighlightPanelMouseDown = null;

        /// <summary>
        /// Set on mouse down and cleared on mouse up, enter or leave; MouseMove only reports a
        /// resize while it is set.
        /// </summary>
        private bool isResize = false;
        /// <summary>
        /// Mouse-down point; MouseMove reuses xLoc for a horizontal panel and yLoc for a vertical
        /// one, so the reported drag keeps only the axis across the line.
        /// </summary>
        private int xLoc = 0, yLoc = 0;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;


        public MyHighlightPanel(PanelType type, PictureBox firstAnchor, PictureBox secondAnchor)
            : base()
        {
            _type = type;
            _firstAnchor = firstAnchor;
            _secondAnchor = secondAnchor;
            this.Margin = new Padding(0, 0, 0, 0);
            this.Padding = new Padding(0, 0, 0, 0);

            // Only the thin dimension is set here; until an anchor raises Move, the panel keeps
            // its default location and length.
            if (_type == PanelType.Horizontal)
            {
                this.Height = 1;
            }
            else if (_type == PanelType.Vertical)
            {
                this.Width = 1;
            }

            _firstAnchor.Move += new EventHandler(Anchor_Move);
            _secondAnchor.Move += new EventHandler(Anchor_Move);
            this.Paint += new PaintEventHandler(MyHighlightPanel_Paint);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            // The anchors hold references to this panel through their Move events, so removing the
            // handlers stops them calling Anchor_Move on a disposed panel; a new delegate for the
            // same method and target matches the one added.
            _firstAnchor.Move -= new EventHandler(Anchor_Move);
            _secondAnchor.Move -= new EventHandler(Anchor_Move);
            this.Paint -= new PaintEventHandler(MyHighlightPanel_Paint);
            this.ResizeEvent = null;
            this.MyHighlightPanelMouseDown = null;

            base.Dispose(disposing);
        }

        # region " Event Handlers/Functions "

        private void MyHighlightPanel_MouseEnter(object sender, EventArgs e)
        {
            isResize = false;
        }

        private void MyHighlightPanel_MouseLeave(object sender, EventArgs e)
        {
            isResize = false;
        }

        /// <summary>
        /// The mouse handlers are not subscribed to the panel's mouse events, so they do not run
        /// and ResizeEvent and MyHighlightPanelMouseDown are not raised.
        /// </summary>
        private void MyHighlightPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (isResize)
            {
                MouseEventArgs args;
                if (_type == PanelType.Horizontal)
                {
                    // Example: a press at (40, 0) and a move to (55, 6) report (40, 6), so a
                    // horizontal line is only dragged up or down.
                    args = new MouseEventArgs(e.Button, e.Clicks,
                            xLoc, e.Y, e.Delta);
                    if (ResizeEvent != null) ResizeEvent(sender, args);
                }
                else if (_type == PanelType.Vertical)
                {
                    args = new MouseEventArgs(e.Button, e.Clicks,
                            e.X, yLoc, e.Delta);
                    if (ResizeEvent != null) ResizeEvent(sender, args);
                }
            }
        }

        private void MyHighlightPanel_MouseUp(object sender, MouseEventArgs e)
        {
            isResize = false;
        }

        private void MyHighlightPanel_MouseDown(object sender, MouseEventArgs e)
        {
            isResize = true;
            xLoc = e.X;
            yLoc = e.Y;
            if (MyHighlightPanelMouseDown != null) MyHighlightPanelMouseDown(sender, e);
        }


        /// <summary>
        /// True shows a north-south arrow over a horizontal line or an east-west arrow over a
        /// vertical one; false restores the default cursor for either.
        /// </summary>
        public void EnableResizeCursor(bool enable)
        {
            if (enable)
            {
                if (_type == PanelType.Horizontal)
                {
                    this.Cursor = Cursors.SizeNS;
                }
                else if (_type == PanelType.Vertical)
                {
                    this.Cursor = Cursors.SizeWE;
                }
            }
            else
            {
                if (_type == PanelType.Horizontal)
                {
                    this.Cursor = Cursors.Default;
                }
                else if (_type == PanelType.Vertical)
                {
                    this.Cursor = Cursors.Default;
                }
            }
        }


        private void MyHighlightPanel_Paint(object sender, PaintEventArgs e)
        {

            // With pen width 1 this pattern alternates one-pixel dashes and gaps, giving a dotted
            // line.
            float[] dashValues = { 1, 1, 1, 1 };
            Pen pen = new Pen(System.Drawing.Color.Gray, 1);
            pen.DashPattern = dashValues;
            // The line runs along row 0 or column 0, the panel's single pixel of thickness.
            if (_type == PanelType.Horizontal)
                e.Graphics.DrawLine(pen, new Point(0, 0), new Point(this.Width, 0));
            else
                e.Graphics.DrawLine(pen, new Point(0, 0), new Point(0, this.Height));
            // A pen is created on every paint, so it is disposed here to release its GDI handle.
            pen.Dispose();
        }


        private void Anchor_Move(object sender, EventArgs e)
        {
            // Example: a first anchor at (10, 20) and a second at (110, 20) put a horizontal panel
            // at (13, 23) with width 110, the second anchor's X coordinate itself.
            if (_type == PanelType.Horizontal)
            {
                this.Location = new Point(_firstAnchor.Location.X + 3, _firstAnchor.Location.Y + 3);
                this.Width = _secondAnchor.Location.X;
            }
            else
            {
                // A vertical panel sits one pixel lower than a horizontal one relative to the
                // first anchor, and takes its height from the second anchor's Y.
                this.Location = new Point(_firstAnchor.Location.X + 3, _firstAnchor.Location.Y + 4);
                this.Height = _secondAnchor.Location.Y;
            }

        }

        # endregion " Event Handlers/Functions "

    }
}
