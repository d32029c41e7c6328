/*
 * Saves and restores a switch control's settings through .NET binary serialization and maps the
 * host's generic control interface onto switch state. The constructor sets defaults; the private
 * serialization constructor runs after it and overwrites them from the stream, treating several
 * keys as optional so that older saved layouts still load. GetObjectData writes the keys that
 * constructor reads back. The two-line label lives in SwitchName as "first,second", and the
 * ControlName, TextLine1 and TextLine2 properties all split or join that one string. Value and
 * ControlName marshal cross-thread sets onto the control's UI thread.
 */
using System;
using System.Runtime.Serialization;
using CommonComponents;
using Gfunctions = VallaTor;
using SwitchControl;
using System.Windows.Forms;

namespace VallaTor
{
    [Serializable]
    public class SwitchContainerObject : SwitchControlObj, IControlSettings, ISerializable, IControlOptions, IPluginContainerObject
    {
        /// <summary>
        /// Property names handed to the base class by the constructor; the list includes this
        /// field's own name.
        /// </summary>
        private string[] NamesToRemove = {"ECMSourceID", "AccessibleDescription", "AccessibleName", "AccessibleRole", 
            "BackColor", "BackgroundImage", "GdiCharSet", "Cursor", "RightToLeft", "UseWaitCursor", "AllowDrop", 
            "AutoValidate", "ContextMenuStrip", "Enabled", "ImeMode", "TabIndex", "TabStop", "Visible", "DataBindings", 
            "Tag", "CausesValidation", "Anchor", "AutoScroll", "AutoScrollMargin", "AutoScrollMinSize", "AutoSize", 
            "AutoSizeMode", "Dock", "Margin", "MaximumSize", "MinimumSize", "Padding", "Size", "ControlName", "fPoint", 
            "SwitchName", "ToolTipInfo", "Type", "Value", "Default", "Max", "Min", "Unit", "Font", "CanIndex", 
            "InvertedValue", "TableValue", "Optional1", "Optional2", "UpdateType", "HardwareRawValue", "CurrentMaster", 
            "Seperator", "inChannel", "inType", "BaseComponent", "TableLayoutPanel", "AllowMoveUpdate", "AllowResizeUpdate", 
            "ButtonText", "SetupError", "OldControl", "ComponentName", "EngUnitsName", "EngUnitsValue", "GainValue", "GaugeFont", 
            "GaugeName", "GaugeTypeF", "GaugeUnits", "HardwareOutputName", "HardwareOutputValue", "IndicatorType", "InputName", 
            "InputValue", "NamesToRemove", "PrcentLoadValue", "TextAlign", "TextFont",
            "TextForeColor", "TextLine", "PercentLoadValue", "MyDisposing", "DitherCurrentValue"};

        #region "  Public Functions & Subs  "

        public SwitchContainerObject()
        {
            // Defaults for a newly placed switch; a deserialised one starts from them too and
            // then takes the saved ones from the stream.
            this.Pipename = ServerTypeConverter.GetDefault();
            this.Multiplier = 1;
            this.Unit = "";
            this.SwitchOpenText = "OFF";
            this.SwitchClosedText = "ON";
            // Assigned last, so the base receives this instance's list.
            base.NamesToRemove = NamesToRemove;
        }

        /// <summary>
        /// Called by the formatter on load; every key it reads must match a key GetObjectData
        /// writes. A missing required key throws SerializationException, which the outer catch
        /// swallows, so every later field keeps its default.
        /// </summary>
        private SwitchContainerObject(SerializationInfo info, StreamingContext ctxt) : this()
        {
            try
            {
                Type = info.GetInt32("Type");
                // Resize is enabled while ComponentSize is restored below and is then replaced by
                // the saved AllowComponentResize flag.
                AllowComponentResize = true;
                BackgroundColor = (System.Drawing.Color)info.GetValue("BackgroundColor", typeof(System.Drawing.Color));
                // Held true while the value and other fields are restored, then replaced by the
                // saved flag at the end.
                FreezeValue = true;
                ControlName = info.GetString("ControlName");
                var hardware = (HardwareData)info.GetValue("IONumber", typeof(HardwareData));
                // Older relay hardware is renamed to the switch module, e.g. channel "Relay3"
                // becomes "Switch3" with type "SwitchModule".
                if (hardware.Type == "Relay") hardware.SetChannelType(hardware.Channel.Replace("Relay", "Switch"), "SwitchModule");
                IONumber = hardware;
                SwitchDefault = (SwitchState)info.GetValue("SwitchDefault", typeof(SwitchState));
                // InterlockSetup is optional: if the key is absent, the exception is caught and
                // the property stays as it was.
                try
                {
                    InterlockSetup = (InterlockData)info.GetValue("InterlockSetup", typeof(InterlockData));
                    if (InterlockSetup.Type == "Relay") InterlockSetup.UpdateToNewName();
                }
                catch
                {
                }
                TableName = info.GetString("TableName");
                SwitchClosedText = info.GetString("SwitchClosedText");
                SwitchOpenText = info.GetString("SwitchOpenText");

                BackgroundColor = (System.Drawing.Color)info.GetValue("BackgroundColor", typeof(System.Drawing.Color));
                ComponentSize = (System.Drawing.Size)info.GetValue("ComponentSize", typeof(System.Drawing.Size));
                SwitchValue = (SwitchState)info.GetValue("SwitchValue", typeof(SwitchState));
                SwitchFont = (System.Drawing.Font)info.GetValue("SwitchFont", typeof(System.Drawing.Font));
                SwitchForeColor = (System.Drawing.Color)info.GetValue("SwitchForeColor", typeof(System.Drawing.Color));
                BackgroundPicture = (System.Drawing.Image)info.GetValue("BackgroundPicture", typeof(System.Drawing.Image));
                LabelFont = (System.Drawing.Font)info.GetValue("LabelFont", typeof(System.Drawing.Font));
                ForeColor = (System.Drawing.Color)info.GetValue("ForeColor", typeof(System.Drawing.Color));
                BorderStyle = (System.Windows.Forms.BorderStyle)info.GetValue("BorderStyle", typeof(BorderStyle));
                BackgroundImageLayout = (ImageLayout)info.GetValue("BackgroundImageLayout", typeof(ImageLayout));

                //Read In Program Level Data

                try
                {
                    // If reading Multiplier as a double fails, it is read as a 16-bit integer and
                    // widened; if that fails too, the outer catch ends loading.
                    Multiplier = info.GetDouble("Multiplier");
                }
                catch
                {
                    Multiplier = Convert.ToDouble(info.GetInt16("Multiplier"));
                }
                Resolution = info.GetInt16("Resolution");

                Pipename = info.GetString("Pipename");

                AllowComponentResize = info.GetBoolean("AllowComponentResize");

                // Streams without Location or MoveValue are marked as old controls, which changes
                // how FreezeValue is read below.
                try
                {
                    Location = (System.Drawing.Point)info.GetValue("Location", typeof(System.Drawing.Point));
                    AllowComponentMove = info.GetBoolean("MoveValue");
                }
                catch
                {
                    OldControl = true;
                }

                // Dither keys are optional; reading stops at the first missing one and keeps those
                // already read.
                try
                {
                    DitherBaseValue = info.GetDouble("DitherBaseValue");
                    DitherEnable = info.GetBoolean("DitherEnable");
                    DitherRange = info.GetInt16("DitherRange");
                    DitherType = (DitherType)info.GetValue("DitherType", typeof(DitherType));
                    DitherUpdateTime = info.GetInt16("DitherUpdateTime");
                }
                catch
                {
                }
                // Old controls stored the freeze flag with the opposite meaning, so it is
                // inverted; e.g. a saved true becomes FreezeValue false.
                if (OldControl) FreezeValue = !info.GetBoolean("FreezeValue");
                else FreezeValue = info.GetBoolean("FreezeValue");
            }
            catch
            {
            }
        }

        /// <summary>
        /// LinkDemand requires the immediate caller to hold the SerializationFormatter permission.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // The label is saved as TextLine1 and TextLine2 joined by a comma. A SwitchName of
            // "Pump" is saved as "Pump,", which reloads with TextLine1 "Pump" and TextLine2 "".
            info.AddValue("ControlName", TextLine1 + "," + TextLine2);
            info.AddValue("IONumber", IONumber);
            info.AddValue("SwitchDefault", SwitchDefault);
            info.AddValue("InterlockSetup", InterlockSetup);
            info.AddValue("TableName", TableName);
            info.AddValue("Type", Type);
            info.AddValue("SwitchClosedText", SwitchClosedText);
            info.AddValue("SwitchOpenText", SwitchOpenText);
            info.AddValue("BackgroundColor", BackgroundColor);
            info.AddValue("AllowComponentResize", AllowComponentResize);
            info.AddValue("ComponentSize", ComponentSize);

            // The SwitchValue key holds SwitchDefault, so a reloaded switch starts in its default
            // state rather than its last state.
            info.AddValue("SwitchValue", SwitchDefault);
            info.AddValue("FreezeValue", FreezeValue);
            info.AddValue("SwitchFont", SwitchFont);
            info.AddValue("SwitchForeColor", SwitchForeColor);
            info.AddValue("BackgroundPicture", BackgroundPicture);
            info.AddValue("LabelFont", LabelFont);
            info.AddValue("ForeColor", ForeColor);
            info.AddValue("BorderStyle", BorderStyle);
            info.AddValue("BackgroundImageLayout", BackgroundImageLayout);
            info.AddValue("Multiplier", Multiplier);
            info.AddValue("Resolution", Resolution);
            info.AddValue("Pipename", Pipename);
            info.AddValue("Location", Location);
            info.AddValue("MoveValue", AllowComponentMove);
            info.AddValue("DitherBaseValue", DitherBaseValue);
            info.AddValue("DitherEnable", DitherEnable);
            info.AddValue("DitherRange", DitherRange);
            info.AddValue("DitherType", DitherType);
            info.AddValue("DitherUpdateTime", DitherUpdateTime);
        }

        /// <summary>
        /// Gets or sets name of switch control
        /// </summary>
        /// <value>A <see cref="String" /> representing the switch control's name</value>
        /// <returns>A <see cref="String" /> representing the switch control's name</returns>
        public override string ControlName
        {
            set
            {
                // The base name is set on the calling thread before any marshalling.
                base.ControlName = value;
                // InvokeRequired is true off the UI thread; Invoke then runs SetControlName there
                // and blocks until it finishes.
                if (InvokeRequired)
                {
                    var d = new SetTextDelegate(SetControlName);
                    Invoke(d, new object[] { value });
                }
                else
                {
                    SwitchName = value;
                    UpdateType = Gfunctions.ValueType.ConfigUpdated;
                }
            }
            get
            {
                // Shows both lines as one name, e.g. "Pump,Start" becomes "Pump Start".
                return SwitchName.Replace(",", " ").Trim();
            }
        }

        private void SetControlName(string value)
        {
            SwitchName = value;
            UpdateType = Gfunctions.ValueType.ConfigUpdated;
        }

        /// <summary>
        /// Gets or sets first line of text
        /// </summary>
        /// <value>A <see cref="String" /> containing the first line of text</value>
        /// <returns>A <see cref="String" /> containing the first line of text</returns>
        [System.ComponentModel.Description("First line of text"), System.ComponentModel.Category("Text")]
        public override string TextLine1
        {
            get
            {
                // A name without a comma is the first line alone.
                int index = SwitchName.IndexOf(",");
                if (index < 0) return SwitchName;
                return SwitchName.Substring(0, index);
            }
            set
            {
                // Rebuilds the name around the current second line, e.g. setting "Fan" on
                // "Pump,Start" gives "Fan,Start", and on "Pump" gives "Fan,".
                SwitchName = value + "," + TextLine2;
            }
        }

        /// <summary>
        /// Gets or sets second line of text
        /// </summary>
        /// <value>A <see cref="String" /> containing the second line of text</value>
        /// <returns>A <see cref="String" /> containing the second line of text</returns>
        [System.ComponentModel.Description("Second line of text"), System.ComponentModel.Category("Text")]
        public override string TextLine2
        {
            get
            {
                int index = SwitchName.IndexOf(",");
                if (index < 0) return "";
                // Takes everything after the first comma, e.g. "A,B,C" gives "B,C".
                return SwitchName.Substring(index + 1, SwitchName.Length - index - 1);
            }
            set
            {
                SwitchName = TextLine1 + "," + value;
            }
        }

        /// <summary>
        /// Gets or sets the default value of the switch control
        /// </summary>
        /// <value> 0 = off, 1 = on</value>
        /// <returns>Returns the default value of the switch control</returns>
        public override double Default
        {
            get
            {
                // Converts the enum's underlying value to a double.
                return Convert.ToDouble(SwitchDefault);
            }
            set
            {
                // Any nonzero value selects On; only zero selects Off, e.g. 0.4 gives On.
                if (Convert.ToBoolean(value))
                    SwitchDefault = SwitchState.On;
                else
                    SwitchDefault = SwitchState.Off;
            }
        }

        /// <summary>
        /// Gets or sets the value of the switch control
        /// </summary>
        /// <value> 0 = off, 1 = on</value>
        /// <returns>Returns the value of the switch control</returns>
        public override double Value
        {
            get
            {
                return Convert.ToDouble(SwitchValue);
            }
            set
            {
                // Cross-thread sets go through SetValue, which also flags a value update; the
                // direct path here does not set UpdateType.
                if (InvokeRequired)
                {
                    var d = new SetDoubleDelegate(SetValue);
                    Invoke(d, new object[] { value });
                }
                else
                {
                    // Same rule as Default: nonzero is On and zero is Off.
                    if (Convert.ToBoolean(value))
                        SwitchValue = SwitchState.On;
                    else
                        SwitchValue = SwitchState.Off;
                }
            }
        }

        private delegate void SetDoubleDelegate(double value);

        private delegate void SetTextDelegate(string value);

        private void SetValue(double value)
        {
            if (Convert.ToBoolean(value))
                SwitchValue = SwitchState.On;
            else
                SwitchValue = SwitchState.Off;
            // Marks the change as a value update rather than a configuration update.
            UpdateType = Gfunctions.ValueType.ValueUpdated;
        }

        /// <summary>
        /// Gets or sets the switch control's type
        /// </summary>
        /// <returns>Returns the control's type</returns>
        public override int Type
        {
            get
            {
                return (int)SwitchType;
            }
            set
            {
                // Casting the integer to the enum accepts any number, including values with no
                // named member.
                SwitchType = (SwitchTechnology)value;
            }
        }

        /// <summary>
        /// Copies the groups of settings chosen in properties from source onto this control, after
        /// the base class has applied its share.
        /// </summary>
        public override void ApplyProperties(SetProperties properties, Object source, Object target)
        {
            base.ApplyProperties(properties, source, target);
            // Source must implement IControlSettings, or this cast throws before any group is
            // copied.
            IControlSettings src = (IControlSettings)source;

            //ScaleFactor
            if (properties.Scale)
            {
                this.Resolution = src.Resolution;
                this.Multiplier = src.Multiplier;
            }

            //Control Specific Properties
            if (properties.ControlSpecific)
            {
                // This group, and the default, font and colour groups below, are copied only from
                // another switch; any other source leaves them unchanged.
                if (source is SwitchContainerObject)
                {
                    SwitchContainerObject obj = (SwitchContainerObject)source;
                    this.SwitchType = obj.SwitchType;
                    this.SwitchClosedText = obj.SwitchClosedText;
                    this.SwitchOpenText = obj.SwitchOpenText;
                }
            }

            //Default Value
            if (properties.DefaultValue)
            {
                if (source is SwitchContainerObject)
                {
                    SwitchContainerObject obj = (SwitchContainerObject)source;
                    this.SwitchDefault = obj.SwitchDefault;
                }
            }

            //component Font
            if (properties.ComponentFont)
            {
                if (source is SwitchContainerObject)
                {
                    SwitchContainerObject obj = (SwitchContainerObject)source;
                    this.SwitchFont = obj.SwitchFont;
                }
            }

            //Component Color
            if (properties.ComponentTextColor)
            {
                if (source is SwitchContainerObject)
                {
                    SwitchContainerObject obj = (SwitchContainerObject)source;
                    this.SwitchForeColor = obj.SwitchForeColor;
                }
            }


            //Label Color
            if (properties.TextColor)
            {
                // Label colour is taken from any Control, not only from a switch.
                Control obj = (Control)source;
                this.ForeColor = obj.ForeColor;
            }

            //Label Font
            if (properties.TextFont)
            {
                if (source is SwitchContainerObject)
                {
                    SwitchContainerObject obj = (SwitchContainerObject)source;
                    this.LabelFont = obj.LabelFont;
                }
            }
        }

        #endregion

        /// <summary>
        /// Explicit implementation that gives IControlOptions callers the base class's
        /// BaseComponent.
        /// </summary>
        object IControlOptions.BaseComponent { get { return base.BaseComponent; } }
    }
}
