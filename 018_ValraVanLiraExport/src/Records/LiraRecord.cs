/*
 * Typed base class for one fixed-width field. Setting Value stores the typed value, turns it into
 * text with the overridable ConvertValueToString, and passes that text to the base Record's
 * SetValue. The subclasses only change the conversion. ValidateValue adds an ASCII-only check on
 * top of the base validation.
 */
using System;
using ValraVan.Core.FixedLengthRecords;

namespace ValraVan.LiraExport.Records
{
    public class LiraRecord<TValue> : Record
    {
        private TValue _value;

        /// <summary>
        /// The shorter constructors fill in the defaults: allowEmpty false, padLeft true and a
        /// space as the padding character.
        /// </summary>
        public LiraRecord(string name, int from, int to) : this(name, from, to, false, true, ' ')
        {
        }

        public LiraRecord(string name, int from, int to, bool allowEmpty)
            : this(name, from, to, allowEmpty, true, ' ')
        {
        }

        public LiraRecord(string name, int from, int to, bool allowEmpty, bool padLeft)
            : this(name, from, to, allowEmpty, padLeft, ' ')
        {
        }

        public LiraRecord(string name, int from, int to, bool allowEmpty, bool padLeft, char paddingChar)
            : base(name, from, to, allowEmpty, padLeft, paddingChar)
        {
        }

        public TValue Value
        {
            get { return _value; }
            // The typed value is kept even if SetValue then throws, so after a rejected assignment
            // Value and the stored text can differ.
            set
            {
                _value = value;
                var stringValue = ConvertValueToString(value);
                SetValue(stringValue);
            }
        }

        /// <summary>
        /// Null becomes null and everything else uses ToString with the current culture. Doubles
        /// therefore use LiraFloatRecord instead.
        /// </summary>
        protected virtual string ConvertValueToString(TValue rawValue)
        {
            if (rawValue == null)
                return null;

            return rawValue.ToString();
        }

        protected override void ValidateValue(string rawValue)
        {
            base.ValidateValue(rawValue);

            // validate content
            foreach (var c in rawValue)
            {
                // simulate Windows-1250 codepage without exception
                if (c > 0x7f)
                {
                    throw new ArgumentException(String.Format("{0}: rawValue '{1}' contains non-ASCII character '{2}'", Name, rawValue, c), "rawValue");
                }
            }
        }

    }
}
