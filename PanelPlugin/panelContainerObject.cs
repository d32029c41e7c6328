/*
 * Defines the panel control object that the panel tool creates. Its constructor passes a list of
 * property names to the base class. For custom serialization, GetObjectData writes twelve named
 * values, and the private deserialization constructor reads them back by the same names. That
 * constructor treats a missing alignment as optional, and marks an object without a stored
 * location or move flag as OldControl. ApplyProperties first lets the base class copy settings
 * from a source control, then copies text alignment, text color and font when the given flags ask
 * for them.
 */
using System;
using System.Text;
using Infragistics.Win;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing;
using System.Runtime.Serialization;
using System.ComponentModel.Design;
using System.Security.Permissions;


namespace VallaTor
{
    [Serializable]
    public class PanelContainerObject : LabelPanelObj, IControlSettings, ISerializable, IControlOptions, IPluginContainerObject
    {
        /// <summary>
        /// Property names grouped by the inline comments; the list also contains its own name
        /// "NamesToRemove". The constructor gives this array to the base class through
        /// base.NamesToRemove, so this field hides the base member of the same name.
        /// </summary>
        private string[] NamesToRemove = new string[] 
        	{"ECMSourceID", 
			// Label Specific
			"AccessibleDescription",
			"AccessibleName",
			"AccessibleRole",
			"BackgroundImage",
			"GdiCharSet",
			"Cursor",
			"RightToLeft",
			"UseWaitCursor",

			// Ultra Winforms Specific
			"AllowDrop",
			"AutoValidate",
			"ContextMenuStrip",
			"Enabled",
			"ImeMode",
			"TabIndex",
			"TabStop",
			"Visible",
			
			// Generic
			"DataBindings", 
			"Tag",
			"CausesValidation",
			
			// Fixed size and location
			"Anchor",
			"AutoScroll",
			"AutoScrollMargin",
			"AutoScrollMinSize",
			"AutoSize",
			"AutoSizeMode",
			"Dock",
			"Margin",
			"MaximumSize",
			"MinimumSize",
			"Padding",
			"Size",
		// From fPoint classes
			"ControlName",
			"fPoint",        
			"SwitchName",
			"ToolTipInfo",
			"Type",
			"Value",
			"Default",
			"Max",
			"Min",
			"Resolution",
			"Multiplier",
			"Unit",
			"Font",
			"SwitchClosedText",
			"SwitchOpenText",
			"TableName",
			"InterlockSetup",
			"IONumber",
            "ForeColor",
            "BackColor",
			"Seperator",
			"inChannel",
            "inType",
			"BaseComponent",
			"TableLayoutPanel",

			"AllowMoveUpdate",
			"AllowResizeUpdate",
			"SetupError",
			"Pipename",
			"OldControl",
			"CanIndex",
			"Optional1",
			"Optional2",
			"CurrentMaster",
			"HardwareRawValue",
			"InvertedValue",
			"TableValue",
			"UpdateType",
			"ButtonText",
			"ComponentName",
			"EngUnitsName",
			"EngUnitsValue",
			"FreezeValue",
			"GainValue",
			"GaugeFont",
			"GaugeName",
			"GaugeTypeF",
			"GaugeUnits",
			"HardwareOutputName",
			"HardwareOutputValue",
			"IndicatorType",
			"InputName",
			"InputValue",
			"LableFont",
			"NamesToRemove",
			"PercentLoadValue",
			"SwitchDefault",
			"SwitchFont",
			"SwitchForeColor",
			"SwitchType",
			"SwitchValue",
			"TextLine1",
			"TextLine2",

			"InterlockDependencies",
			"LabelFont",
			"MyDisposing",

			// For Dither Controls
			"DitherCurrentValue",
			"DitherEnable",
			"DitherUpdateTime",
			"DitherRange",
			"DitherBaseValue",
			"DitherType"
        };


        /// <summary>
        /// Runs first in every instance, because the deserialization constructor chains to it
        /// through this().
        /// </summary>
        public PanelContainerObject()
        {
            SetupError = false;
            base.NamesToRemove = NamesToRemove;
        }
        /// <summary>
        /// The outer catch swallows any failure. If a value is missing, the reads after it are
        /// skipped, and those properties keep what this() and the earlier reads set.
        /// </summary>
        private PanelContainerObject(SerializationInfo info, StreamingContext ctxt) : this()
        {
            try
            {
                // Set to true before ComponentSize is assigned, and replaced by the stored flag
                // only after the size has been applied.
                this.AllowComponentResize = true;
                ComponentSize = (Size)info.GetValue("ComponentSize", typeof(Size));
                AllowComponentResize = info.GetBoolean("AllowComponentResize");
                TextFont = (Font)info.GetValue("TextFont", typeof(Font));
                TextForeColor = (Color)info.GetValue("TextForeColor", typeof(Color));
                BackgroundPicture = (Image)info.GetValue("BackgroundPicture", typeof(Image));
                this.BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
                this.TextLine = info.GetString("TextLine");
                this.BorderStyle = (BorderStyle)info.GetValue("BorderStyle", typeof(BorderStyle));


                this.BackgroundImageLayout = (ImageLayout)info.GetValue("BackgroundImageLayout", typeof(ImageLayout));

                // Has its own empty catch, so a stream without TextAlign keeps the default
                // alignment and still goes on to read Location and MoveValue.
                try
                {
                    this.TextAlign = (HAlign)info.GetValue("TextAlign", typeof(HAlign));
                }
                catch (Exception)
                {
                }
                // If Location reads but MoveValue does not, the location is kept and OldControl is
                // still set to true.
                try
                {
                    this.Location = (Point)info.GetValue("Location", typeof(Point));
                    AllowComponentMove = info.GetBoolean("MoveValue");
                }
                catch
                {
                    OldControl = true;

                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Writes the same names the deserialization constructor reads, so adding a value means
        /// changing both methods. The LinkDemand requires callers to hold the
        /// SerializationFormatter permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("AllowComponentResize", this.AllowComponentResize);
            info.AddValue("ComponentSize", this.ComponentSize);
            info.AddValue("TextFont", this.TextFont);
            info.AddValue("TextForeColor", this.TextForeColor);
            info.AddValue("BackgroundPicture", this.BackgroundPicture);
            info.AddValue("BackgroundColor", this.BackgroundColor);
            info.AddValue("TextLine", this.TextLine);
            info.AddValue("BorderStyle", this.BorderStyle);
            info.AddValue("BackgroundImageLayout", this.BackgroundImageLayout);
            info.AddValue("TextAlign", this.TextAlign);
            info.AddValue("Location", this.Location);
            info.AddValue("MoveValue", this.AllowComponentMove);

        }

        /// <summary>
        /// The base class copies its settings first, and this method then adds the panel-specific
        /// ones. Alignment and font are copied only when the source is also a PanelContainerObject;
        /// any other source is skipped for those flags.
        /// </summary>
        public override void ApplyProperties(SetProperties properties, object source, object target)
        {
            base.ApplyProperties(properties, source, target);
            IControlSettings settings = (IControlSettings)source;

            if (properties.ControlSpecific == true)
            {
                if (source is PanelContainerObject)
                {
                    PanelContainerObject panel = (PanelContainerObject)source;
                    TextAlign = panel.TextAlign;
                }
            }

            if (properties.TextColor == true)
            {
                // Casts the source to Control and copies its ForeColor directly, without the type
                // check used for the other flags.
                Control control = (Control)source;
                this.ForeColor = control.ForeColor;
            }
            if (properties.TextFont == true)
            {
                if (source is PanelContainerObject)
                {
                    PanelContainerObject panel = (PanelContainerObject)source;
                    this.TextFont = panel.TextFont;
                }
            }
        }

        /// <summary>
        /// Explicit interface member that returns the base class's BaseComponent.
        /// </summary>
        object IControlOptions.BaseComponent
        {
            get
            {
                return base.BaseComponent;
            }
        }

    }
}
