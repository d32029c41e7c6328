/*
 * Holds a named parameter's bit position, bit length, multiplier, offset and latest value as plain
 * fields, with no validation or conversion.
 */
using System;

namespace VallaTor
{
    class Parameter
    {
        private string _Name;
        private UInt16 _StartBit;
        private UInt16 _Length;
        private double _Multiplier;
        private int _Offset;
        /// <summary>
        /// Nothing here derives CurrentValue from the other fields, so callers must set it
        /// themselves.
        /// </summary>
        private double _CurrentValue;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// StartBit and Length accept any UInt16 value, including zero, without checks.
        /// </summary>
        public UInt16 StartBit
        {
            get { return _StartBit; }
            set { _StartBit = value; }
        }
        public UInt16 Length
        {
            get { return _Length; }
            set { _Length = value; }
        }
        public double Multiplier
        {
            get { return _Multiplier; }
            set { _Multiplier = value; }
        }
        public int Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }
        public double CurrentValue
        {
            get { return _CurrentValue; }
            set { _CurrentValue = value; }
        }

    }
}
