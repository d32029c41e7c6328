namespace VallaTor
{
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Tests string or key strokes to determine if they are a number
    /// Returns a number
    /// </summary>
    public class CheckForNumber
    {
        private string _Number = null;
        /// <summary>
        /// Returns the value as a string
        /// </summary>
        public string strNumber
        {
            get
            {
                return _Number;
            }
        }

        private double _dblNumber = 0;
        /// <summary>
        /// Returns the tested string as a number, else 0 if not valid
        /// </summary>
        public double dblNumber
        {
            get
            {
                return _dblNumber;
            }
        }

        private bool _isNumeric = false;
        /// <summary>
        /// Returns true or false depending on number or not
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return _isNumeric;
            }
        }

        /// <summary>
        /// Tests for numbers given a KeyEventArgs from key down
        /// </summary>
        /// <param name="e"></param>
        public CheckForNumber(KeyEventArgs e)
        {
            int keypadOffset = 0;

            // allow digits (top row or keypad), backspace and the keypad minus key.
            // the shift key marks the key stroke as handled.
            if ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) && (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9)
                && e.KeyCode != Keys.Back && e.KeyCode != Keys.Subtract)
            {
                _Number = null;
                e.Handled = true;
            }
            // With Shift held, the top-row keys give symbols rather than digits, so the stroke is
            // rejected even when the key code is a digit.
            if (Control.ModifierKeys == Keys.Shift)
            {
                _Number = null;
                e.Handled = true;
            }

            // Keypad digits are shifted down by 48 to the matching character, for example key
            // value 101 minus 48 gives 53, the character 5.
            if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
            {
                keypadOffset = Keys.NumPad0 - Keys.D0;
            }

            if (e.KeyCode == Keys.Subtract)
            {
                _Number = "-";
            }
            else if (!e.Handled)
            {
                // Only an accepted key appends its character; a rejected key leaves strNumber
                // null. Only keypad minus gives "-".
                _Number = _Number + (char)(e.KeyValue - keypadOffset);
            }
        }

        /// <summary>
        /// Tests a string for validity as a number returns true/false in IsNumeric
        /// </summary>
        /// <param name="stringToTest"></param>
        public CheckForNumber(string stringToTest)
        {
            // Any style with invariant culture accepts forms such as "1,234.5", "(5)" or currency
            // symbols; on failure dblNumber is set to 0 and IsNumeric is false.
            _isNumeric = double.TryParse(stringToTest, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out this._dblNumber);
        }
    }
}
