/*
 * Defines a serializable plugin control that stores its appearance, layout, hardware channel and
 * connection settings. The public constructor sets defaults and passes a list of property names to
 * the base class. The private deserialization constructor first runs the public constructor, then
 * overwrites the defaults with saved values. GetObjectData writes the same keys back, so any key
 * added to one side must also be added to the other.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Drawing;


namespace VallaTor
{
    [Serializable()]
    public class FMETContainerObject : FMETControlObj, IControlOptions, ISerializable
    {
        /// <summary>
        /// This private field hides the base member of the same name. The constructor copies it to
        /// the base class, and the list includes its own name, "NamesToRemove".
        /// </summary>
        private string[] NamesToRemove = new string[] {"NamesToRemove","AccessibleDescription", "AccessibleName", "AccessibleRole", "BackColor", "BackgroundImage", "BorderStyle",
        "GdiCharSet", "Cursor", "RightToLeft", "UseWaitCursor", "AllowDrop", "AutoValidate", "ContextMenuStrip", "Enabled",
        "ImeMode", "TabIndex", "TabStop", "Visible", "DataBindings", "Tag", "CausesValidation","Anchor", "AutoScroll", "AutoScrollMargin",
        "AutoScrollMinSize", "AutoSize", "AutoSizeMode", "Dock", "Margin", "MaximumSize", "MinimumSize", "Padding", "Size","ControlName","fPoint","SwitchName",
        "ToolTipInfo","Type","Value","Default","Max","Min","Resolution","Multiplier","Unit","Font","SwitchClosedText","SwitchOpenText","InterlockSetup",
        "CanIndex","InvertedValue","TableValue","Optional1","Optional2","UpdateType","HardwareRawValue","ComponentName","CurrentMaster","Seperator","BaseComponent","ForeColor","Running",
        "ClosedLoop","TableLayoutPanel","AllowMoveUpdate","AllowResizeUpdate","SetupError","OldControl","ButtonText","EngUnitsName","FreezeValue","GaugeName","GaugeTypeF","GaugeUnits","HardwareOutputName",
        "HardwareOutputValue","IndicatorType","InputName","InputValue","LabelFont","SwitchDefault","SwitchFont","SwitchFontColor","SwitchType","SwitchValue","TextAlign","TextLine","TextLine1","TextLine2",
        "EngUnitsValue","SwitchForeColor","InterlockDependencies","IONumber","ECMSourceID","GainValue","GaugeFont","PercentLoadValue","TableName","MyDisposing","DitherCurrentValue","DitherEnable","DitherUpdateTime",
        "DitherRange","DitherBaseValue","DitherType"};

        public FMETContainerObject()
        {
            Pipename = "PeakAdapter_#1";
            // The explicit base qualifier is needed because an unqualified NamesToRemove would
            // refer to the private field above, not the base class field.
            base.NamesToRemove = this.NamesToRemove;
            TableName = "NotNeeded";

            // Sets the default hardware channel. Deserialization replaces it with the saved
            // IONumber when that key can be read.
            HardwareData hardware = new HardwareData();
            hardware.SetChannelType("None", "Control Board (FMET)");
            IONumber = hardware;
        }     
        

        #region Serialization
        /// <summary>
        /// Chaining to this() puts the defaults in place first. If any read throws, for example on
        /// a missing key or a wrong type, the outer catch swallows it. Values read before the
        /// failure are kept and the rest stay at their defaults, so the order of the reads matters.
        /// </summary>
        private FMETContainerObject(SerializationInfo info, StreamingContext ctxt) : this()
        {
            try
            {
                // Set before any read so resizing stays allowed if a read fails before the saved
                // AllowComponentResize value is reached.
                AllowComponentResize = true;
                
                ControlName = info.GetString("ControlName");
                BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
                ComponentSize = (Size)info.GetValue("ComponentSize", typeof(Size));
                BackgroundPicture = (Image)info.GetValue("BackgroundPicture", typeof(Image));
                TextFont = (Font)info.GetValue("TextFont", typeof(Font));
                TextForeColor = (Color)info.GetValue("TextForeColor", typeof(Color));
                BorderStyle = (BorderStyle)info.GetValue("BorderStyle", typeof(BorderStyle));
                BackgroundImageLayout = (ImageLayout)info.GetValue("BackgroundImageLayout", typeof(ImageLayout));
                IONumber = (HardwareData)info.GetValue("IONumber", typeof(HardwareData));
                Pipename = info.GetString("Pipename");
                TableName = info.GetString("TableName");
                //check for users options
                AllowComponentResize = info.GetBoolean("AllowComponentResize");

                // Location and MoveValue have their own try so that data lacking them still keeps
                // every value read above.
                try
                {
                    Location = (Point)info.GetValue("Location", typeof(Point));
                    AllowComponentMove = info.GetBoolean("MoveValue");
                }
                catch //no point data means this is not the new version
                {
                    OldControl = true;
                }
            }
            catch
            {
            }
            
           
        }

        /// <summary>
        /// A LinkDemand requires the immediate caller to hold the SerializationFormatter
        /// permission.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ControlName", ControlName);
            info.AddValue("BackgroundColor", BackgroundColor);
            info.AddValue("ComponentSize", ComponentSize);
            info.AddValue("BackgroundPicture", BackgroundPicture);
            info.AddValue("TextFont", TextFont);
            info.AddValue("TextForeColor", TextForeColor);
            info.AddValue("BorderStyle", BorderStyle);
            info.AddValue("AllowComponentResize",AllowComponentResize);
            info.AddValue("BackgroundImageLayout", BackgroundImageLayout);
            info.AddValue("IONumber", IONumber);
            info.AddValue("Pipename", Pipename);
            info.AddValue("TableName", TableName);
            // These two keys are the ones the deserialization constructor uses to tell old data
            // from new, marking OldControl when they are missing.
            info.AddValue("Location", Location);
            info.AddValue("MoveValue", AllowComponentMove);
             
        }
        #endregion Serialization

        //preview changes to control
        public override void ApplyProperties(SetProperties properties, object source, object target)
        {

        }

        /// <summary>
        /// An explicit interface implementation, so this property is reachable only through an
        /// IControlOptions reference. It returns the base class's BaseComponent.
        /// </summary>
        object IControlOptions.BaseComponent
        {
            get { return base.BaseComponent; }
        }
    }
}
