using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VallaTor;

namespace SwitchControl
{
    /// <summary>
    /// The switch: SwitchName ("line1,line2") as two text lines in LabelFont and ForeColor over a
    /// button showing ButtonText in SwitchFont and SwitchForeColor. A press of the button flips a
    /// Toggle switch's SwitchValue; a Momentary one is closed while pressed. A value changed so is
    /// flagged in UpdateType. Press and release reach the plug-in as ButtonPressed and
    /// ButtonReleased (MyUserControl).
    /// </summary>
    public class SwitchControlObj : MyUserControl
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel();
        private readonly Label line1 = new Label();
        private readonly Label line2 = new Label();
        private readonly Button button = new Button();
        private string switchName = ",";
        private SwitchState switchValue;

        public SwitchControlObj()
        {
            Size = new Size(100, 90);
            BorderStyle = BorderStyle.FixedSingle;
            table.ColumnCount = 1;
            table.RowCount = 3;
            line1.Dock = DockStyle.Fill;
            line1.TextAlign = ContentAlignment.BottomCenter;
            line2.Dock = DockStyle.Fill;
            line2.TextAlign = ContentAlignment.TopCenter;
            button.Dock = DockStyle.Fill;
            button.ForeColor = DefaultForeColor;
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            table.Controls.Add(line1, 0, 0);
            table.Controls.Add(line2, 0, 1);
            table.Controls.Add(button, 0, 2);
            // Hooked before BaseComponent hooks the button, so ButtonPressed and ButtonReleased
            // are raised with the value already changed.
            button.MouseDown += new MouseEventHandler(button_MouseDown);
            button.MouseUp += new MouseEventHandler(button_MouseUp);
            BaseComponent = table;
            // The plug-in shows the open text on every release of any part; hooked after
            // BaseComponent, this shows the value again, so a toggled switch stays closed.
            foreach (Control part in new Control[] { this, table, line1, line2, button })
                part.MouseUp += new MouseEventHandler(part_MouseUp);
            // Open and closed texts edited in the toolbox show at once.
            PropertyChanged += new PropertyValueChangedEventHandler(SwitchControlObj_PropertyChanged);
        }

        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) Press(true);
        }

        private void button_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) Press(false);
        }

        private void part_MouseUp(object sender, MouseEventArgs e)
        {
            ShowValue();
        }

        private void SwitchControlObj_PropertyChanged(object sender, PropertyValueChangedEventArgs e)
        {
            ShowValue();
        }

        private void Press(bool down)
        {
            SwitchState old = switchValue;
            if (SwitchType == SwitchTechnology.Momentary) SwitchValue = down ? SwitchState.Closed : SwitchState.Open;
            else if (down) SwitchValue = switchValue == SwitchState.Closed ? SwitchState.Open : SwitchState.Closed;
            if (switchValue == old) return;
            UpdateType = VallaTor.ValueType.ValueUpdated;
            // The host hears of a changed setting through PropertyChanged and sends the value.
            RaisePropertyChanged(this, new PropertyValueChangedEventArgs(null, old));
        }

        /// <summary>
        /// The two text lines, split at the first comma; a name without one is the first line.
        /// </summary>
        public new string SwitchName
        {
            get { return switchName; }
            set
            {
                switchName = value;
                int index = value == null ? -1 : value.IndexOf(",");
                line1.Text = index < 0 ? value : value.Substring(0, index);
                line2.Text = index < 0 ? "" : value.Substring(index + 1);
            }
        }

        /// <summary>
        /// The button shows SwitchClosedText while Closed, SwitchOpenText while Open.
        /// </summary>
        public new SwitchState SwitchValue
        {
            get { return switchValue; }
            set { switchValue = value; ShowValue(); }
        }

        private void ShowValue()
        {
            ButtonText = switchValue == SwitchState.Closed ? SwitchClosedText : SwitchOpenText;
        }

        public new string ButtonText { get { return button.Text; } set { button.Text = value; } }

        [TypeConverter(typeof(FilteredFontConverter))]
        public new Font SwitchFont { get { return button.Font; } set { button.Font = value; } }

        public new Color SwitchForeColor { get { return button.ForeColor; } set { button.ForeColor = value; } }

        [TypeConverter(typeof(FilteredFontConverter))]
        public new Font LabelFont { get { return line1.Font; } set { line1.Font = line2.Font = value; } }
    }
}
