/*
 * Shows one selected object in a property grid that fills the control, and forwards the grid's
 * value-changed events to this control's PropertyChanged subscribers. Setting TargetObject selects
 * an object. A timer, polling every 500 ms, clears the selection once the selected object reports
 * MyDisposing. Dispose unhooks the grid and timer handlers and drops all subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// Summary description for ToolBoxControlObj.
    /// </summary>
    public class ToolBoxControlObj : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PropertyGrid ToolBoxPropertyGrid;
        private System.Windows.Forms.Timer timer;

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.ToolBoxPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // ToolBoxPropertyGrid
            // 
            this.ToolBoxPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ToolBoxPropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.ToolBoxPropertyGrid.Name = "ToolBoxPropertyGrid";
            this.ToolBoxPropertyGrid.Size = new System.Drawing.Size(202, 508);
            this.ToolBoxPropertyGrid.TabIndex = 0;
            // 
            // ToolBoxControlObj
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ToolBoxPropertyGrid);
            this.Name = "ToolBoxControlObj";
            this.Size = new System.Drawing.Size(202, 508);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Backing delegate for PropertyChanged, called from the grid's value-changed handler and
        /// set to null in Dispose.
        /// </summary>
        PropertyValueChangedEventHandler PropertyChangedHandler;
        public event PropertyValueChangedEventHandler PropertyChanged
        {
            add { PropertyChangedHandler += value; }
            remove { PropertyChangedHandler -= value; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        #endregion

        // ToolBox constructor InitializeComponent
        public ToolBoxControlObj()
        {
            InitializeComponent();
            this.ToolBoxPropertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(ToolBoxPropertyGrid_PropertyValueChanged);

            // The timer is created here and runs from construction until Dispose.
            timer = new System.Windows.Forms.Timer();
            timer.Tick += new System.EventHandler(this.timer_Tick);
            timer.Interval = 500;
            timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Unhooking the grid and timer handlers lets neither raise events into this control
            // after disposal; the timer is stopped and let go.
            ToolBoxPropertyGrid.PropertyValueChanged -= new PropertyValueChangedEventHandler(ToolBoxPropertyGrid_PropertyValueChanged);
            if (timer != null)
            {
                timer.Tick -= new System.EventHandler(this.timer_Tick);
                timer.Dispose();
            }

            PropertyChangedHandler = null;
            base.Dispose(disposing);
        }

        public object TargetObject
        {
            set
            {
                try
                {
                    // A null value is ignored, so the previous selection stays; exceptions from
                    // assigning SelectedObject are caught and discarded.
                    if (value != null) ToolBoxPropertyGrid.SelectedObject = value;
                }
                catch (Exception)
                {
                }
            }
        }

        void ToolBoxPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Passes the grid's sender and arguments through unchanged; with no subscribers the
            // event is dropped.
            if(PropertyChangedHandler != null)
                PropertyChangedHandler(s, e);
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
            if (ToolBoxPropertyGrid.SelectedObject == null) return;
            // The cast requires every object given to TargetObject to be a MyUserControl.
            MyUserControl control = (MyUserControl)ToolBoxPropertyGrid.SelectedObject;
            // Clearing the selection within one tick of MyDisposing going true keeps the grid from
            // editing that control.
            if (control.MyDisposing) ToolBoxPropertyGrid.SelectedObject = null;
        }

        public void DisposeComponent()
        {
        }

        /// <summary>
        /// Both flags default to false and are only stored here.
        /// </summary>
        private bool allowResizeUpdate = false;
        public bool AllowResizeUpdate
        {
            get { return allowResizeUpdate; }
            set { allowResizeUpdate = value; }
        }

        private bool allowMoveUpdate = false;
        public bool AllowMoveUpdate
        {
            get { return allowMoveUpdate; }
            set { allowMoveUpdate = value; }
        }
    }
}
