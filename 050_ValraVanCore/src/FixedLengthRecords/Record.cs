/*
 * One field of a fixed-length text line: a name and the columns it fills (1-based, both ends
 * included). SetValue checks the text with ValidateValue and stores it padded to the field's width,
 * on the left or on the right, with the padding character. A field that was never set is written
 * as padding only and is valid only when it may be empty.
 */
using System;

namespace ValraVan.Core.FixedLengthRecords
{
    public abstract class Record
    {
        private string _value;

        protected Record(string name, int from, int to, bool allowEmpty, bool padLeft, char paddingChar)
        {
            Name = name;
            From = from;
            To = to;
            AllowEmpty = allowEmpty;
            PadLeft = padLeft;
            PaddingChar = paddingChar;
        }

        public string Name { get; private set; }

        public int From { get; private set; }

        public int To { get; private set; }

        public int Width { get { return To - From + 1; } }

        public bool AllowEmpty { get; private set; }

        public bool PadLeft { get; private set; }

        public char PaddingChar { get; private set; }

        /// <summary>
        /// The field's text, exactly Width characters long.
        /// </summary>
        public string StringValue
        {
            get
            {
                var value = _value ?? String.Empty;
                return PadLeft ? value.PadLeft(Width, PaddingChar) : value.PadRight(Width, PaddingChar);
            }
        }

        /// <summary>
        /// Null is taken as empty text. The text is stored only when ValidateValue accepts it.
        /// </summary>
        protected void SetValue(string rawValue)
        {
            rawValue = rawValue ?? String.Empty;
            ValidateValue(rawValue);
            _value = rawValue;
        }

        /// <summary>
        /// Rejects empty text for a field that may not be empty, and text longer than the field.
        /// </summary>
        protected virtual void ValidateValue(string rawValue)
        {
            if (String.IsNullOrEmpty(rawValue) && !AllowEmpty)
                throw new ArgumentException(String.Format("{0}: value may not be empty", Name), "rawValue");
            if (rawValue != null && rawValue.Length > Width)
                throw new ArgumentException(String.Format("{0}: value '{1}' is longer than {2} characters", Name, rawValue, Width), "rawValue");
        }

        /// <summary>
        /// Throws when the field was never given a value and may not be empty.
        /// </summary>
        public void Validate()
        {
            if (_value == null && !AllowEmpty)
                throw new InvalidOperationException(String.Format("{0}: no value set", Name));
        }
    }
}
