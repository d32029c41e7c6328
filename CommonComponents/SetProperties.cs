/*
 * Holds eighteen independent boolean flags in one object. Each flag is kept in a private field and
 * exposed through a public property with a plain getter and setter. Every flag starts false, so a
 * new instance reports all options off until a caller sets one. No flag reads or changes another,
 * and there is no constructor logic, validation or change notification, so the setters can be
 * called in any order. A value read back is the last value written to that property, or false if
 * none was written.
 */
namespace VallaTor
{
    //Declares the class and defines the private and public properties of the class.
    #region Set Properties Class

    public class SetProperties
    {
        /// <summary>
        /// Because of the false initializer, a caller that never assigns AllowMove reads false.
        /// </summary>
        private bool _AllowMove = false;
        public bool AllowMove
        {
            get
            {
                return _AllowMove;
            }
            set
            {
                // The setter stores any value as given, so assigning true twice leaves the flag
                // true with no other effect.
                _AllowMove = value;
            }
        }

        /// <summary>
        /// This flag is independent of AllowMove: setting one never changes the other, so both can
        /// be true at once.
        /// </summary>
        private bool _AllowResize = false;
        public bool AllowResize
        {
            get
            {
                return _AllowResize;
            }
            set
            {
                _AllowResize = value;
            }

        }
 
        /// <summary>
        /// Despite its name this holds only true or false, not a color value; the same holds for
        /// BackgroundImage, BackgroundImageLayout and BorderStyle below.
        /// </summary>
        private bool _BackgroundColor = false;
        public bool BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
            set
            {
                _BackgroundColor = value;
            }
        }

        private bool _BackgroundImage = false;
        public bool BackgroundImage
        {
            get
            {
                return _BackgroundImage;
            }
            set
            {
                _BackgroundImage = value;
            }
        }
        private bool _BackgroundImageLayout = false;
        public bool BackgroundImageLayout
        {
            get
            {
                return _BackgroundImageLayout;
            }
            set
            {
                _BackgroundImageLayout = value;
            }
        }
        private bool _BorderStyle = false;
        public bool BorderStyle
        {
            get
            {
                return _BorderStyle;
            }
            set
            {
                _BorderStyle = value;
            }
        }

        /// <summary>
        /// Size is a bool here, so it records a yes or no, never a width or height.
        /// </summary>
        private bool _Size = false;
        public bool Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
            }
        }
        /// <summary>
        /// ComponentFont and TextFont are separate fields, so turning one on leaves the other at
        /// its own value.
        /// </summary>
        private bool _ComponentFont = false;
        public bool ComponentFont
        {
            get
            {
                return _ComponentFont;
            }
            set
            {
                _ComponentFont = value;
            }
        }

        /// <summary>
        /// ComponentTextColor and TextColor are also stored apart and may differ.
        /// </summary>
        private bool _ComponentTextColor = false;
        public bool ComponentTextColor
        {
            get
            {
                return _ComponentTextColor;
            }
            set
            {
                _ComponentTextColor = value;
            }
        }
        private bool _TextFont = false;
        public bool TextFont
        {
            get
            {
                return _TextFont;
            }
            set
            {
                _TextFont = value;
            }
        }
        private bool _TextColor = false;
        public bool TextColor
        {
            get
            {
                return _TextColor;
            }
            set
            {
                _TextColor = value;
            }
        }

        /// <summary>
        /// The field is private, so ControlSpecific, like every flag here, changes only through its
        /// setter.
        /// </summary>
        private bool _ControlSpecific = false;
        public bool ControlSpecific
        {
            get
            {
                return _ControlSpecific;
            }
            set
            {
                _ControlSpecific = value;
            }
        }

        private bool _Interlock = false;
        public bool Interlock
        {
            get
            {
                return _Interlock;
            }
            set
            {
                _Interlock = value;
            }
        }
        private bool _Hardware = false;
        public bool Hardware
        {
            get
            {
                return _Hardware;
            }
            set
            {
                _Hardware = value;
            }
        }
        private bool _InterpolationTable = false;
        public bool InterpolationTable
        {
            get
            {
                return _InterpolationTable;
            }
            set
            {
                _InterpolationTable = value;
            }
        }

        /// <summary>
        /// Scale holds a flag, not a numeric factor.
        /// </summary>
        private bool _Scale = false;
        public bool Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                _Scale = value;
            }
        }

        private bool _Server = false;
        public bool Server
        {
            get
            {
                return _Server;
            }
            set
            {
                _Server = value;
            }
        }
        
        /// <summary>
        /// DefaultValue is itself a flag that defaults to false; it stores no default for any other
        /// property.
        /// </summary>
        private bool _DefaultValue = false;
        public bool DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                _DefaultValue = value;
            }
        }
    }
    #endregion
}
