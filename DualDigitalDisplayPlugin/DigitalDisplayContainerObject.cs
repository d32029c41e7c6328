/*
 * A WinForms digital display control that maps the plugin's generic value properties onto the base
 * class's engineering-units, hardware-output and input values. It saves and restores its settings
 * through ISerializable, and copies settings from another control. Each value setter checks
 * InvokeRequired and, off the UI thread, marshals the write through Control.Invoke with a private
 * delegate. UpdateType records whether a value or the configuration changed. The serialization
 * constructor first chains to the default constructor, then reads the keys GetObjectData writes,
 * catching exceptions so streams lacking some entries still load.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using ControlUpdateType = VallaTor.ValueType;

namespace VallaTor
{
    [Serializable()]
    public class DigitalDisplayContainerObject : DualDigitalDisplayObj, IControlSettings, ISerializable, IControlOptions, IPluginContainerObject
    {
        /// <summary>
        /// Property names handed to the base class by the constructor through base.NamesToRemove;
        /// the list includes its own name alongside the value, font and layout properties.
        /// </summary>
        private string[] NamesToRemove = new string[]
         {
            "ECMSourceID",
            "AccessibleDescription",
            "AccessibleName", 
            "AccessibleRole", 
            "BackColor", 
            "BackgroundImage", 
            "GdiCharSet", 
            "Cursor", 
            "RightToLeft",  
            "UseWaitCursor", 
            "AllowDrop", 
            "AutoValidate", 
            "ContextMenuStrip", 
            "Enabled", 
            "ImeMode", 
            "TabIndex", 
            "TabStop", 
            "Visible", 
            "DataBindings", 
            "Tag", 
            "CausesValidation",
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
			"ControlName",
			"fPoint",
			"SwitchName",
			"ToolTipInfo", 
			"Type",
			"Value",
			"Unit",
			"Font",
			"SwitchClosedText",
			"SwitchOpenText",
			"CanIndex",
			"InvertedValue",
            "TableValue",
            "Optional1",
            "Optional2",
            "UpdateType",
            "HardwareRawValue",
            "ComponentName",
            "CurrentMaster",
            "Seperator",
            "BaseComponent",
            "TableLayoutPanel",
            "AllowMoveUpdate",
            "AllowResizeUpdate",
            "SetupError",
            "OldControl" ,
            "ForeColor",
            "ButtonText",
            "FreezeValue",
            "GainValue",
            "GaugeFont",
            "GaugeName",
            "GaugeTypeF",
            "GaugeUnits",
            "IndicatorType",
            "LabelFont",
            "NamesToRemove",
            "PercentLoadValue",
            "SwitchDefault",
            "SwitchFont",
            "SwitchForeColor",
            "SwitchType",
            "SwitchValue",
            "TextAlign",
            "TextLine",
            "TextLine1",
            "TextLine2",
            "MyDisposing",
		    "DitherCurrentValue"

         };

        /// <summary>
        /// Used with Control.Invoke by the setters to run the assignment on the thread that owns
        /// the control's handle; Invoke blocks the caller until the delegate returns.
        /// </summary>
        private delegate void SetDoubleDelegate(double value);
        private delegate void SetTextDelegate(string value);

        /// <summary>
        /// Also runs first for every deserialized instance through this(), so Pipename starts from
        /// ServerTypeConverter.GetDefault() and changes only when the stream's Pipename entry is
        /// reached.
        /// </summary>
        public DigitalDisplayContainerObject()
        {
            Pipename = ServerTypeConverter.GetDefault();
            base.NamesToRemove = NamesToRemove;
        }

        #region ISerializable Members

        /// <summary>
        /// The outer catch swallows any failure, so every property assigned before the failing read
        /// keeps its restored value and every later one keeps the defaults from the constructors.
        /// </summary>
        private DigitalDisplayContainerObject(SerializationInfo info, StreamingContext ctxt) :
            this()
        {
            try
            {
                // Set before ComponentSize is applied; if restoration stops early it remains true,
                // otherwise the stored flag replaces it further down.
                AllowComponentResize = true;
                ControlName = info.GetString("ControlName");
                BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
                ComponentSize = (Size)info.GetValue("ComponentSize", typeof(Size));                
                BackgroundPicture = (Image)info.GetValue("BackgroundPicture", typeof(Image));
                TextFont = (Font)info.GetValue("TextFont", typeof(Font));
                TextForeColor = (Color)info.GetValue("TextForeColor", typeof(Color));
                BorderStyle = (BorderStyle)info.GetValue("BorderStyle", typeof(BorderStyle));
                EngUnitsName = info.GetString("EngUnitsName");
                HardwareOutputName = info.GetString("HardwareOutputName");
                InputName = info.GetString("InputName");
                EngUnitsValue = info.GetDouble("EngUnitsValue");
                // GetObjectData saves Default under the EngUnitsValue key, so that one saved
                // number restores both EngUnitsValue and Default.
                Default = info.GetDouble("EngUnitsValue");
                this.BackgroundImageLayout = (ImageLayout)info.GetValue("BackgroundImageLayout", typeof(ImageLayout));
                IONumber = (HardwareData)info.GetValue("IONumber", typeof(HardwareData));
                // If the entry cannot be read as a double, a second attempt reads it as Int16 and
                // widens it; a failure there drops to the outer catch.
                try
                {
                    Multiplier = info.GetDouble("Multiplier");
                }
                catch
                {
                    Multiplier = Convert.ToDouble(info.GetInt16("Multiplier"));
                }
                TableName = info.GetString("TableName");
                // InterlockSetup is optional: any exception here, including one from reading Type,
                // is ignored. A setup whose Type is "Relay" goes through UpdateToNewName right
                // after loading.
                try
                {
                    InterlockSetup = (InterlockData)info.GetValue("InterlockSetup", typeof(InterlockData));

                    if (this.InterlockSetup.Type == "Relay")
                        this.InterlockSetup.UpdateToNewName();
                }
                catch
                {
                }
                Resolution = info.GetInt16("Resolution");
                Max = info.GetDouble("Max");
                Min = info.GetDouble("Min");
                Pipename = info.GetString("Pipename");

                AllowComponentResize = info.GetBoolean("AllowComponentResize");

                // Location and MoveValue are read together; if either is missing OldControl is
                // set, though a Location read before the failure stays applied.
                try
                {
                    Location = (Point)info.GetValue("Location", typeof(Point));
                    AllowComponentMove = info.GetBoolean("MoveValue");
                }
                catch
                {
                    OldControl = true;
                }

                // The dither group is optional; entries are read in order, so a failure keeps the
                // earlier ones and leaves the rest at their defaults.
                try
                {
                    DitherBaseValue = info.GetDouble("DitherBaseValue");
                    DitherEnable = info.GetBoolean("DitherEnable");
                    DitherRange = info.GetInt16("DitherRange");
                    DitherType = (DitherType)info.GetValue("DitherType", typeof(DitherType));
                    DitherUpdateTime = info.GetInt16("DitherUpdateTime");
                }
                catch { }
             


            }
            catch
            {

            }
        }

        /// <summary>
        /// LinkDemand requires the immediate caller to hold SerializationFormatter permission.
        /// Every key the deserialization constructor reads must be written here under the same
        /// name.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {

            info.AddValue("ControlName", ControlName);
            info.AddValue("BackgroundColor", BackgroundColor);
            info.AddValue("ComponentSize", ComponentSize);            
            info.AddValue("BackgroundPicture", BackgroundPicture);
            info.AddValue("TextFont", TextFont);
            info.AddValue("TextForeColor", TextForeColor);
            info.AddValue("BorderStyle", BorderStyle);
            info.AddValue("EngUnitsName", EngUnitsName);
            info.AddValue("HardwareOutputName", HardwareOutputName);
            info.AddValue("InputName", InputName);
            info.AddValue("ComponentName", ComponentName);
            info.AddValue("EngUnitsValue", Default);
            info.AddValue("HardwareOutputValue", HardwareOutputValue);
            info.AddValue("InputValue", InputValue);
            
            info.AddValue("AllowComponentResize", AllowComponentResize);
            info.AddValue("BackgroundImageLayout", BackgroundImageLayout);
            info.AddValue("IONumber", this.IONumber);
            info.AddValue("Multiplier", this.Multiplier);
            info.AddValue("TableName", this.TableName);
            info.AddValue("InterlockSetup", this.InterlockSetup);
            info.AddValue("Resolution", this.Resolution);
            info.AddValue("Max", this.Max);
            info.AddValue("Min", this.Min);
            info.AddValue("Pipename", this.Pipename);
            info.AddValue("Location", this.Location);
            info.AddValue("MoveValue", AllowComponentMove);

            //Dither
            info.AddValue("DitherBaseValue",DitherBaseValue);
            info.AddValue("DitherEnable", DitherEnable);
            info.AddValue("DitherRange",DitherRange);
            info.AddValue("DitherType",DitherType);
            info.AddValue("DitherUpdateTime",DitherUpdateTime);
        }

        #endregion

        #region Members unique to Device
        /// <summary>
        /// Mirrors Value within the Min..Max span at the current Resolution. Example: Min 0, Max
        /// 100, Resolution 1, Value 30.456 rounds to 30.5, which sits 30.5 above Min, giving 100 -
        /// 30.5 = 69.5. Math.Round accepts only 0 to 15 digits.
        /// </summary>
        public override double InvertedValue
        {
            get
            {
                double rounded = System.Math.Round(Value, Resolution);
                double aboveMin = rounded - Min;
                double mirrored = Max - aboveMin;
                return System.Math.Round(mirrored, Resolution);
            }
        }
        public override double HardwareRawValue
        {
            get
            {
                return HardwareOutputValue;
            }
            // Off the UI thread, UpdateType is set on the calling thread before the synchronous
            // Invoke writes HardwareOutputValue; on the UI thread the order is reversed. Both are
            // set by the time the setter returns.
            set
            {
               
                if (this.InvokeRequired)
                {
                    UpdateType = ControlUpdateType.ValueUpdated;
                    SetDoubleDelegate d = new SetDoubleDelegate(SetHardwareRawValue);
                    this.Invoke(d, new object[] { value });                    
                }
                else
                {
                    this.HardwareOutputValue = value;
                    UpdateType = ControlUpdateType.ValueUpdated;              
                }
            }
        }
        /// <summary>
        /// Invoke target for HardwareRawValue; it sets only the value because the caller has
        /// already set UpdateType.
        /// </summary>
        private void SetHardwareRawValue(double value)
        {
            this.HardwareOutputValue = value;           
        }
        public override double TableValue
        {
            get
            {
                return this.InputValue;
            }
            // Same marshalling pattern as HardwareRawValue, storing into InputValue.
            set
            {
                if (this.InvokeRequired)
                {
                    UpdateType = ControlUpdateType.ValueUpdated;
                    SetDoubleDelegate d = new SetDoubleDelegate(SetTableValue);
                    this.Invoke(d, new object[] { value });
                }
                else
                {
                    this.InputValue = value;
                    UpdateType = ControlUpdateType.ValueUpdated;
                }
            }

        }
        private void SetTableValue(double value)
        {
            this.InputValue = value;
            
        }

        /// <summary>
        /// A name change marks the update as ConfigUpdated rather than ValueUpdated, unlike the value
        /// setters.
        /// </summary>
        public override string ControlName
        {
            get
            {
                return base.DDName;
            }
            // Here UpdateType is set inside the delegate, so on both paths it is assigned on the
            // UI thread after DDName.
            set
            {
                if (this.InvokeRequired)
                {
                    SetTextDelegate d = new SetTextDelegate(SetControlName);
                    this.Invoke(d, new object[] { value });
                }
                else
                {
                    base.DDName = value;
                    this.UpdateType = ControlUpdateType.ConfigUpdated;
                }
            }
        }
        private void SetControlName(string value)
        {
            base.DDName = value;
            this.UpdateType = ControlUpdateType.ConfigUpdated;
        }

        /// <summary>
        /// Reads and writes EngUnitsValue with the same Invoke pattern as HardwareRawValue.
        /// </summary>
        public override double Value
        {
            get
            {                
                return EngUnitsValue;
            }
            set
            {                
                if (this.InvokeRequired)
                {
                    UpdateType = ControlUpdateType.ValueUpdated;
                    SetDoubleDelegate d = new SetDoubleDelegate(SetValue);
                    this.Invoke(d, new object[] { value });
                }
                else
                {
                    this.EngUnitsValue = value;
                    UpdateType = ControlUpdateType.ValueUpdated;
                }
            }
        }
        private void SetValue(double value)
        {
            this.EngUnitsValue = value;
        }

        /// <summary>
        /// Copies selected setting groups from source after the base class applies its own. source
        /// must implement IControlSettings or the cast throws InvalidCastException. Scale settings
        /// come from any such source, while names, text colour and text font are copied only when
        /// source is a DigitalDisplayContainerObject.
        /// </summary>
        public override void ApplyProperties(VallaTor.SetProperties properties, object source, object target)
        {
            base.ApplyProperties(properties, source, target);
            IControlSettings mySource = (IControlSettings)source;
            if (properties.Scale)
            {
                Resolution = mySource.Resolution;
                Max = mySource.Max;
                Min = mySource.Min;
                Multiplier = mySource.Multiplier;
            }

            if (properties.ControlSpecific)
            {
                if (source is DigitalDisplayContainerObject)
                {
                    DigitalDisplayContainerObject dsource = (DigitalDisplayContainerObject)source;
                    EngUnitsName = dsource.EngUnitsName;
                    HardwareOutputName = dsource.HardwareOutputName;
                    InputName = dsource.InputName;
                }                
            }
            if (properties.ComponentFont)
            {   
            }
            if (properties.TextColor)
            {
                if (source is DigitalDisplayContainerObject)
                {
                    DigitalDisplayContainerObject dsource = (DigitalDisplayContainerObject)source;
                    TextForeColor = dsource.TextForeColor;
                }
            }
            if (properties.TextFont)
            {
                if (source is DigitalDisplayContainerObject)
                {
                    DigitalDisplayContainerObject dsource = (DigitalDisplayContainerObject)source;
                    TextFont = dsource.TextFont;
                }
            }
        }

        /// <summary>
        /// Explicit interface member exposing the base class's BaseComponent through
        /// IControlOptions.
        /// </summary>
        object IControlOptions.BaseComponent
        {
            get
            {
                return base.BaseComponent;
            }
        }
        #endregion
    }
}
