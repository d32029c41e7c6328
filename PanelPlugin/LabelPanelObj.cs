using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace VallaTor
{
    /// <summary>
    /// The panel: TextLine in TextFont and TextForeColor, aligned by TextAlign.
    /// </summary>
    public class LabelPanelObj : MyUserControl
    {
        private readonly Label label = new Label();
        private HAlign textAlign;

        public LabelPanelObj()
        {
            Size = new Size(160, 40);
            BorderStyle = BorderStyle.FixedSingle;
            label.TextAlign = ContentAlignment.MiddleLeft;
            BaseComponent = label;
        }

        /// <summary>
        /// Set while the panel's setup is in error.
        /// </summary>
        public bool SetupError { get; set; }

        public override string TextLine { get { return label.Text; } set { label.Text = value; } }

        [TypeConverter(typeof(FilteredFontConverter))]
        public override Font TextFont { get { return label.Font; } set { label.Font = value; } }

        /// <summary>
        /// The panel's ForeColor, which its text takes.
        /// </summary>
        public override Color TextForeColor { get { return ForeColor; } set { ForeColor = value; } }

        public override HAlign TextAlign
        {
            get { return textAlign; }
            set
            {
                textAlign = value;
                label.TextAlign = value == HAlign.Center ? ContentAlignment.MiddleCenter
                    : value == HAlign.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
        }
    }
}
