/*
 * Holds one row of a two-result comparison: a label, both values as text, their difference and a
 * flag telling whether they differ. Numeric rows format to four invariant decimals and keep the
 * raw delta, while text rows compare trimmed strings, leave the delta column blank and use 1 or 0
 * as the delta.
 */
using System.Globalization;

namespace Brimeto.Rw.JalneLin.IO.Export
{
    class ResultComparison
    {
        private readonly double _Delta = double.NaN;

        public string Name { get; internal set; }

        public string Value1 { get; internal set; }

        public string Value2 { get; internal set; }

        protected string Delta { get; set; }

        /// <summary>
        /// A NaN delta, from a NaN input or two equal infinities, fails this test, so such a row
        /// never counts as differing.
        /// </summary>
        public bool Differs => System.Math.Abs(_Delta) > 0.00000001;

        public ResultComparison(string name, double val1, double val2)
        { 
            string format = "F4";
            NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;

            Name = name;
            _Delta = val1 - val2;
            Value1 = val1.ToString(format, nfi);
            Value2 = val2.ToString(format, nfi);
            Delta = _Delta.ToString(format, nfi);
        }

        public ResultComparison(string name, string val1, string val2)
        {
            Name = name;
            Value1 = val1.Trim();
            Value2 = val2.Trim();
            _Delta = (Value1 != Value2) ? 1.0 : 0.0;
            Delta = "";
        }

        public override string ToString()
        {
            return string.Format("{0}:\t{1}\t{2}\t{3}", Name.PadRight(32), Value1.PadRight(15), Value2.PadRight(15), Delta.PadRight(15));
        }
    }
}
