/*
 * Builds a three-by-three table as the shown part of a layout control: a title spanning the top
 * row, a row of names and a row of bordered value labels. Every setter below stores its value and
 * calls ShowValues, which rewrites every label from the fields, so any change redraws the whole
 * display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VallaTor
{
    /// <summary>
    /// The digital display: DDName as its title over three values (engineering units, hardware
    /// output, input), each under its name and rounded to Resolution digits, in TextFont and
    /// TextForeColor.
    /// </summary>
    public class DualDigitalDisplayObj : MyUserControl
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel();
        private readonly Label title = new Label();
        private readonly Label[] names = new Label[3], values = new Label[3];
        /// <summary>
        /// ddName starts null, so the title is empty until DDName is set.
        /// </summary>
        private string ddName, engUnitsName = "Eng. Units", hardwareOutputName = "Hardware Output", inputName = "Input";
        private double engUnitsValue, hardwareOutputValue, inputValue;
        private int resolution = 2;

        public DualDigitalDisplayObj()
        {
            Size = new Size(240, 80);
            BorderStyle = BorderStyle.FixedSingle;
            // Three equal columns and rows of 33.3 percent each.
            table.ColumnCount = 3;
            table.RowCount = 3;
            title.Dock = DockStyle.Fill;
            title.TextAlign = ContentAlignment.MiddleCenter;
            table.Controls.Add(title, 0, 0);
            // The title spans all three columns so it is centred over the whole control.
            table.SetColumnSpan(title, 3);
            for (int i = 0; i < 3; i++)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 33.3F));
                names[i] = new Label();
                names[i].Dock = DockStyle.Fill;
                names[i].TextAlign = ContentAlignment.BottomCenter;
                values[i] = new Label();
                values[i].Dock = DockStyle.Fill;
                values[i].TextAlign = ContentAlignment.TopCenter;
                values[i].BorderStyle = BorderStyle.Fixed3D;
                table.Controls.Add(names[i], i, 1);
                table.Controls.Add(values[i], i, 2);
            }
            // Set after the table is filled so that the setter's hooking reaches every label.
            BaseComponent = table;
            // The first fill shows each value as 0.00 under the default names.
            ShowValues();
        }

        private void ShowValues()
        {
            title.Text = ddName;
            string[] valueNames = { engUnitsName, hardwareOutputName, inputName };
            double[] numbers = { engUnitsValue, hardwareOutputValue, inputValue };
            for (int i = 0; i < 3; i++)
            {
                names[i].Text = valueNames[i];
                // Example: 3.14159 with resolution 2 rounds to 3.14 and prints "3.14"; resolution
                // 0 prints "3". A resolution below 0 or above 15 makes Math.Round throw
                // ArgumentOutOfRangeException.
                values[i].Text = Math.Round(numbers[i], resolution).ToString("F" + resolution);
                // Font and colour are applied only to the value labels; the names and title keep
                // their own.
                values[i].Font = TextFont;
                values[i].ForeColor = TextForeColor;
            }
        }

        public string DDName { get { return ddName; } set { ddName = value; ShowValues(); } }
        public override string EngUnitsName { get { return engUnitsName; } set { engUnitsName = value; ShowValues(); } }
        public override string HardwareOutputName { get { return hardwareOutputName; } set { hardwareOutputName = value; ShowValues(); } }
        public override string InputName { get { return inputName; } set { inputName = value; ShowValues(); } }
        public override double EngUnitsValue { get { return engUnitsValue; } set { engUnitsValue = value; ShowValues(); } }
        public override double HardwareOutputValue { get { return hardwareOutputValue; } set { hardwareOutputValue = value; ShowValues(); } }
        public override double InputValue { get { return inputValue; } set { inputValue = value; ShowValues(); } }
        public override int Resolution { get { return resolution; } set { resolution = value; ShowValues(); } }
        [TypeConverter(typeof(FilteredFontConverter))]
        public override Font TextFont { get { return base.TextFont; } set { base.TextFont = value; ShowValues(); } }
        public override Color TextForeColor { get { return base.TextForeColor; } set { base.TextForeColor = value; ShowValues(); } }
    }
}
