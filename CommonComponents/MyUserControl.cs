/*
 * Hosts a layout control's shown part inside a MyHighlightControl and turns mouse input on it into
 * focus, press, release, drag-to-move and handle-resize, with optional grid snapping. A subclass
 * builds its shown part and then sets BaseComponent, whose setter docks it inside the handles and
 * hooks mouse, key and popup wiring on it and on every child it has at that moment. Mouse-down
 * records the start location and screen point that later moves measure from, and the highlight's
 * mouse-down does the same for resizes. Most settings are stored here and overridden by subclasses
 * that redraw, and the toolbox view filters properties through NamesToRemove.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// The common base of the controls placed on a layout. It holds every IControlSettings member
    /// that the containers do not declare, the right-click ControlPopup and the selection handles
    /// (MyHighlightControl) that move and resize it; the shown part (BaseComponent) sits inside
    /// the handles. Its properties show in the toolbox but for NamesToRemove.
    /// </summary>
    public class MyUserControl : UserControl, IControlSettings, IControlPopup, IPluginContainerObject, ICustomTypeDescriptor
    {
        /// <summary>
        /// The handles are the only child added by the constructor; the shown part goes inside
        /// them, which is why HookMouse skips this control.
        /// </summary>
        private readonly MyHighlightControl highlight = new MyHighlightControl();
        private readonly ControlPopup popup;
        private Control component;
        /// <summary>
        /// moveLocation is Location and movePoint the screen point at mouse-down; a drag adds the
        /// screen-point delta to moveLocation, so the result stays right even though the control
        /// moves under the cursor.
        /// </summary>
        private Point moveLocation, movePoint;
        /// <summary>
        /// The same pair for resizing, set by Highlight_MouseDown and read by Highlight_Resize.
        /// </summary>
        private Rectangle startBounds;
        private Point startPoint;
        /// <summary>
        /// Empty by default, so every property shows in the toolbox until a subclass names some to
        /// hide.
        /// </summary>
        private string[] namesToRemove = new string[0];
        private HardwareData ioNumber = new HardwareData();
        private double multiplier = 1;
        private InterlockData interlockSetup = new InterlockData();
        private string tableName = "None";
        private bool allowComponentResize = true;
        private bool allowComponentMove = true;
        private Font labelFont = DefaultFont;
        private Font gaugeFont = DefaultFont;
        private Font switchFont = DefaultFont;
        private Font textFont = DefaultFont;
        private Color textForeColor = DefaultForeColor;
        private Color switchForeColor = DefaultForeColor;

        public event MouseEventHandler OnFocus;
        public event ControlPopupEvent PopupEvent;
        public event EventHandler DisposeRequest;
        public event MouseEventHandler ButtonPressed;
        public event MouseEventHandler ButtonReleased;
        public event PropertyValueChangedEventHandler PropertyChanged;

        public MyUserControl()
        {
            // The handles start in HighlightStyle.None until ChangeHighlightStyle is called.
            highlight.ChangeHighlightStyle(HighlightStyle.None);
            highlight.MyHighlightControlMouseDown += new MouseEventHandler(Highlight_MouseDown);
            highlight.AllResizeEvent += new MouseEventHandler(Highlight_Resize);
            Controls.Add(highlight);
            // The popup must exist before HookMouse runs, since HookMouse assigns it as each
            // hooked control's ContextMenuStrip.
            popup = new ControlPopup(this);
            popup.OnPopupEvent += new PopupEvent(Popup_OnPopupEvent);
            // Here the only child is highlight, which HookMouse skips, so only the control itself
            // is hooked; the shown part is hooked when BaseComponent is set.
            HookMouse(this);
        }

        /// <summary>
        /// Passes a chosen menu item on as PopupEvent, with this control as its main object.
        /// </summary>
        private void Popup_OnPopupEvent(object sender, MouseEventArgs e)
        {
            // The menu's own sender is kept and this control is added as the third argument.
            if (PopupEvent != null)
                PopupEvent(sender, e, this);
        }

        /// <summary>
        /// True once the control is being disposed.
        /// </summary>
        public bool MyDisposing { get; private set; }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before DisposeRequest is raised, so the event fires at most once
            // even if a handler or a later call disposes again.
            if (!MyDisposing)
            {
                MyDisposing = true;
                if (DisposeRequest != null)
                    DisposeRequest(this, EventArgs.Empty);
            }
            // The base Dispose still runs on every call.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The property names the toolbox leaves out.
        /// </summary>
        public string[] NamesToRemove
        {
            get { return namesToRemove; }
            set { namesToRemove = value; }
        }

        /// <summary>
        /// The shown part of the control, placed inside the selection handles.
        /// </summary>
        public object BaseComponent
        {
            get { return component; }
            protected set
            {
                // The cast throws InvalidCastException when the value is not a Control.
                component = (Control)value;
                // Fill keeps the shown part covering the handles' inner area as the control is
                // resized.
                component.Dock = DockStyle.Fill;
                highlight.Controls.Add(component);
                // Hooking after the part is built reaches all its child controls, such as the
                // labels of a table.
                HookMouse(component);
            }
        }

        public void ChangeHighlightStyle(HighlightStyle style)
        {
            highlight.ChangeHighlightStyle(style);
        }

        /// <summary>
        /// Raises PropertyChanged for a setting of this control changed in the toolbox.
        /// </summary>
        public void RaisePropertyChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #region Mouse: focus, press, release, move and resize

        private void HookMouse(Control c)
        {
            c.MouseDown += new MouseEventHandler(Component_MouseDown);
            c.MouseMove += new MouseEventHandler(Component_MouseMove);
            c.MouseUp += new MouseEventHandler(Component_MouseUp);
            // Every hooked part shares one popup, so a right-click anywhere on the control opens
            // the same menu.
            c.ContextMenuStrip = popup;
            // The control's own KeyUp is not hooked: Component_KeyUp calls OnKeyUp, which raises
            // KeyUp, so hooking it here would call itself without end.
            if (c != this)
                c.KeyUp += new KeyEventHandler(Component_KeyUp);
            // Recurses through every descendant present at the time of the call.
            foreach (Control child in c.Controls)
                if (child != highlight)
                    HookMouse(child);
        }

        private void Component_MouseDown(object sender, MouseEventArgs e)
        {
            // Focusing first lets key events reach the control after a click.
            Focus();
            moveLocation = Location;
            // The click point is turned into screen coordinates from the clicked part, since
            // e.Location is relative to that part and may be nested deep inside the control.
            movePoint = ((Control)sender).PointToScreen(e.Location);
            // OnFocus is raised before ButtonPressed, and both carry this control as sender
            // whichever part was clicked.
            if (OnFocus != null)
                OnFocus(this, e);
            if (ButtonPressed != null)
                ButtonPressed(this, e);
        }

        private void Component_MouseMove(object sender, MouseEventArgs e)
        {
            // Only left-button drags move the control.
            if (e.Button != MouseButtons.Left || !AllowComponentMove) return;
            Point p = ((Control)sender).PointToScreen(e.Location);
            // Example: mouse-down at screen (100,50) with Location (20,30), mouse now at (112,47),
            // gives (32,27); with a 10-pixel grid Snap moves it to (30,30).
            Location = Snap(new Rectangle(moveLocation.X + p.X - movePoint.X, moveLocation.Y + p.Y - movePoint.Y, Width, Height)).Location;
        }

        private void Component_MouseUp(object sender, MouseEventArgs e)
        {
            if (ButtonReleased != null)
                ButtonReleased(this, e);
        }

        /// <summary>
        /// A key released on a part of the control is raised as the control's own KeyUp.
        /// </summary>
        private void Component_KeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        private void Highlight_MouseDown(object sender, MouseEventArgs e)
        {
            startBounds = Bounds;
            // Taken in the highlight's screen coordinates, the same ones Highlight_Resize measures
            // with.
            startPoint = highlight.PointToScreen(e.Location);
        }

        /// <summary>
        /// A handle on the left or top (ResizeType.Location) moves that edge, and so the control;
        /// the others move the right or bottom edge.
        /// </summary>
        private void Highlight_Resize(object sender, MouseEventArgs e)
        {
            if (!AllowComponentResize) return;
            Control handle = (Control)sender;
            Point p = highlight.PointToScreen(e.Location);
            // The delta is from the start of the resize and applied to startBounds, not to the
            // current bounds, so successive events do not add up.
            int dx = p.X - startPoint.X, dy = p.Y - startPoint.Y;
            bool location = highlight.ResizeRequestType == ResizeType.Location;
            // A Location-type handle left of the highlight's middle moves the left edge and one
            // above its middle moves the top edge; otherwise, and for any other ResizeType, only
            // Width and Height change.
            bool left = location && handle.Left < highlight.Width / 2, top = location && handle.Top < highlight.Height / 2;
            // Moving the left or top edge changes Location, so it is refused while moving is off.
            if ((left || top) && !AllowComponentMove) return;
            Rectangle r = startBounds;
            // Example: startBounds (20,30,100,60) and the left handle dragged by dx = -10 give X
            // 10 and Width 110, keeping the right edge at 120.
            if (left) { r.X += dx; r.Width -= dx; } else r.Width += dx;
            if (top) { r.Y += dy; r.Height -= dy; } else r.Height += dy;
            r = Snap(r);
            // A result 14 pixels or less in either direction is dropped, so the control keeps its
            // last bounds instead of collapsing or turning inside out.
            if (r.Width > 14 && r.Height > 14) Bounds = r;
        }

        /// <summary>
        /// Puts the corners of r on the grid when SnapToGrid is set.
        /// </summary>
        private static Rectangle Snap(Rectangle r)
        {
            if (!userResources.SnapToGrid) return r;
            int gx = userResources.GridXSpacing, gy = userResources.GridYSpacing;
            // Each edge is rounded to the nearest grid multiple on its own, so width and height
            // become multiples too; grid 10 and r (23,47,55,30) give left 20, top 50, right 80,
            // bottom 80. Math.Round sends a midpoint to the even multiple, so 25 becomes 20.
            int x = (int)Math.Round((double)r.X / gx) * gx, y = (int)Math.Round((double)r.Y / gy) * gy;
            return Rectangle.FromLTRB(x, y, (int)Math.Round((double)r.Right / gx) * gx, (int)Math.Round((double)r.Bottom / gy) * gy);
        }

        #endregion

        #region IControlPopup

        /// <summary>
        /// Takes the control off its layout and disposes it.
        /// </summary>
        public void DisposeComponent()
        {
            // Parent is null when the control was never placed on a layout.
            if (Parent != null)
                Parent.Controls.Remove(this);
            Dispose();
        }

        /// <summary>
        /// This and AllowMoveUpdate are the IControlPopup names for the same two flags as
        /// AllowComponentResize and AllowComponentMove.
        /// </summary>
        public bool AllowResizeUpdate
        {
            get { return AllowComponentResize; }
            set { AllowComponentResize = value; }
        }

        public bool AllowMoveUpdate
        {
            get { return AllowComponentMove; }
            set { AllowComponentMove = value; }
        }

        public virtual TableLayoutPanel TableLayoutPanel
        {
            // Null whenever the shown part is not a TableLayoutPanel.
            get { return component as TableLayoutPanel; }
        }

        #endregion

        #region IControlSettings

        /// <summary>
        /// The virtual settings only store values here; a subclass overrides the ones it shows so
        /// that setting them redraws it, as DualDigitalDisplayObj does.
        /// </summary>
        public virtual string ControlName { get; set; }
        public virtual double Value { get; set; }
        public virtual double Default { get; set; }
        public virtual int Type { get; set; }
        public virtual string TextLine1 { get; set; }
        public virtual string TextLine2 { get; set; }
        /// <summary>
        /// Here the inverted value is Value unchanged.
        /// </summary>
        public virtual double InvertedValue { get { return Value; } }
        public virtual double HardwareRawValue { get; set; }
        public virtual double TableValue { get; set; }

        public IndicatorColor IndicatorType { get; set; }
        public byte ECMSourceID { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public virtual int Resolution { get; set; }

        /// <summary>
        /// The toolbox offers only the "module, channel" list set through
        /// HardwareDataConverter.SetList.
        /// </summary>
        [TypeConverter(typeof(HardwareDataConverter))]
        public HardwareData IONumber
        {
            get { return ioNumber; }
            set { ioNumber = value; }
        }

        public double Multiplier
        {
            get { return multiplier; }
            set { multiplier = value; }
        }

        /// <summary>
        /// Expandable, so Type and Channel are edited in place in the toolbox.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public InterlockData InterlockSetup
        {
            get { return interlockSetup; }
            set { interlockSetup = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public string Unit { get; set; }
        /// <summary>
        /// A read-only copy of Location.
        /// </summary>
        public Point fPoint { get { return Location; } }
        public string SwitchClosedText { get; set; }
        public string SwitchOpenText { get; set; }

        public bool AllowComponentResize
        {
            get { return allowComponentResize; }
            set { allowComponentResize = value; }
        }

        public bool AllowComponentMove
        {
            get { return allowComponentMove; }
            set { allowComponentMove = value; }
        }

        public bool CanIndex { get; set; }
        public string Optional1 { get; set; }
        public string Optional2 { get; set; }
        /// <summary>
        /// The choices come from the server list set through ServerTypeConverter.SetList.
        /// </summary>
        [TypeConverter(typeof(ServerTypeConverter))]
        public string Pipename { get; set; }
        public ValueType UpdateType { get; set; }
        public bool CurrentMaster { get; set; }
        public bool FreezeValue { get; set; }
        public bool OldControl { get; set; }

        /// <summary>
        /// The size, kept while AllowComponentResize is off.
        /// </summary>
        public Size ComponentSize
        {
            get { return Size; }
            // While resizing is off a new size is dropped without notice.
            set { if (AllowComponentResize) Size = value; }
        }

        public Color BackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public Image BackgroundPicture
        {
            get { return BackgroundImage; }
            set { BackgroundImage = value; }
        }

        [TypeConverter(typeof(FilteredFontConverter))]
        public Font LabelFont
        {
            get { return labelFont; }
            set { labelFont = value; }
        }

        [TypeConverter(typeof(FilteredFontConverter))]
        public Font GaugeFont
        {
            get { return gaugeFont; }
            set { gaugeFont = value; }
        }

        [TypeConverter(typeof(FilteredFontConverter))]
        public Font SwitchFont
        {
            get { return switchFont; }
            set { switchFont = value; }
        }

        [TypeConverter(typeof(FilteredFontConverter))]
        public virtual Font TextFont
        {
            get { return textFont; }
            set { textFont = value; }
        }

        public virtual Color TextForeColor
        {
            get { return textForeColor; }
            set { textForeColor = value; }
        }

        public Color SwitchForeColor
        {
            get { return switchForeColor; }
            set { switchForeColor = value; }
        }

        public virtual string TextLine { get; set; }
        public virtual Infragistics.Win.HAlign TextAlign { get; set; }
        public SwitchState SwitchDefault { get; set; }
        public SwitchState SwitchValue { get; set; }
        public string ButtonText { get; set; }
        public string SwitchName { get; set; }
        public SwitchTechnology SwitchType { get; set; }
        public string ComponentName { get; set; }
        public virtual string EngUnitsName { get; set; }
        public virtual string HardwareOutputName { get; set; }
        public virtual string InputName { get; set; }
        public virtual double EngUnitsValue { get; set; }
        public virtual double HardwareOutputValue { get; set; }
        public virtual double InputValue { get; set; }
        public double PercentLoadValue { get; set; }
        public double GainValue { get; set; }
        public string GaugeName { get; set; }
        public string GaugeUnits { get; set; }
        public double DitherBaseValue { get; set; }
        public bool DitherEnable { get; set; }
        public int DitherRange { get; set; }
        public DitherType DitherType { get; set; }
        public int DitherUpdateTime { get; set; }

        /// <summary>
        /// Copies from source the settings every control has, for each flag set; the controls add
        /// their own.
        /// </summary>
        public virtual void ApplyProperties(SetProperties properties, object source, object target)
        {
            // The cast throws InvalidCastException when the source is not an IControlSettings.
            IControlSettings s = (IControlSettings)source;
            // The move and resize flags are copied before the size, so when both flags are set the
            // source's AllowComponentResize decides whether its size is taken.
            if (properties.AllowMove) AllowComponentMove = s.AllowComponentMove;
            if (properties.AllowResize) AllowComponentResize = s.AllowComponentResize;
            if (properties.BackgroundColor) BackgroundColor = s.BackgroundColor;
            if (properties.BackgroundImage) BackgroundPicture = s.BackgroundPicture;
            if (properties.BackgroundImageLayout) BackgroundImageLayout = s.BackgroundImageLayout;
            if (properties.BorderStyle) BorderStyle = s.BorderStyle;
            // Goes through ComponentSize, so the size is ignored while this control's resize flag
            // is off.
            if (properties.Size) ComponentSize = s.ComponentSize;
            // InterlockSetup and IONumber are classes, so after copying, both controls hold the
            // same object and a later edit to one shows in the other.
            if (properties.Interlock) InterlockSetup = s.InterlockSetup;
            if (properties.Hardware) IONumber = s.IONumber;
            if (properties.InterpolationTable) TableName = s.TableName;
            if (properties.Server) Pipename = s.Pipename;
            if (properties.DefaultValue) Default = s.Default;
        }

        #endregion

        #region ICustomTypeDescriptor: the toolbox shows all properties but NamesToRemove

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The true argument makes TypeDescriptor read the type's properties directly instead
            // of calling back into this method, which would recurse.
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(this, attributes, true), shown = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor p in all)
                if (Array.IndexOf(NamesToRemove, p.Name) < 0) shown.Add(p);
            return shown;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // The parameterless form goes through the filtered one, so both leave out
            // NamesToRemove.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        /// <summary>
        /// The other members forward to TypeDescriptor with the same true flag, so only the
        /// property list is changed.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

        #endregion
    }
}
