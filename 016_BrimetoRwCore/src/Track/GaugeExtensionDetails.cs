/*
 * GaugeExtensionDetails holds the widening on each side together with the base gauge. ItalyTwist
 * wraps a TwistTable that maps a base length to a maximum twist. It looks up the table by the
 * station difference, interpolates linearly between neighbouring rows, and uses the last row's
 * value past the end of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core.Track
{
	/// <summary>
	/// Gauge extension
	/// </summary>
    public readonly struct GaugeExtensionDetails
    {
      public readonly double Left;
      public readonly double GaugeWithoutExtension;
      public readonly double Right;

        public GaugeExtensionDetails(double extensionLeft, double gaugeWithoutExtension, double extensionRight)
        {
          Left = extensionLeft;
          GaugeWithoutExtension = gaugeWithoutExtension;
          Right = extensionRight;
        }

        /// <summary>
        /// Exact comparison that ignores the base gauge.
        /// </summary>
        public bool IsZero => Left.Equals(0) && Right.Equals(0);

    }



    public class ItalyTwist
    {
         public ItalyTwist(TwistTable table)
	     {
	          _twistTable = table;
	     }

        public double GetTwistQuality(double stationA, double stationB)
        {
            // The order of the stations does not matter, because the table uses the absolute
            // length.
            return GetTwistQuality(stationB - stationA);
        }

        public double GetTwistQuality(double deltaStation)
        {
            return _twistTable.GetMaxTwist(deltaStation);
        }

        readonly TwistTable _twistTable;

        public class TwistTable
        {
            private readonly Dictionary<double, double> _dictonary;
	        public TwistTable()
	        {
	            _dictonary = new Dictionary<double, double>();
	        }

            public void AddLine(double minLength, double maxTwist)
            {
                // Dictionary.Add throws on a duplicate minLength.
                _dictonary.Add(minLength, maxTwist);
            }

            public double GetMaxTwist(double length)
            {
                length = Math.Abs(length);

                var iidx = _dictonary.OrderBy(ikvp => ikvp.Key).Select((kvp, idx) => new { idx, kvp }); 
                // Index of the last row whose key is at most length; Last throws when the table is
                // empty or length is below the smallest key.
                int lastIdx = iidx.Where(ikvp => ikvp.kvp.Key <= length).Select(ikvp => ikvp.idx).Last(); 
                if (lastIdx >= _dictonary.Count)
                    throw new ArgumentException();

                KeyValuePair<double, double> x1 = iidx.Where(ikvp => ikvp.idx == lastIdx).Select(ikvp => ikvp.kvp).First();

                if (lastIdx + 1 >= _dictonary.Count)
                    return x1.Value;

                var x2 = iidx.Where(ikvp => ikvp.idx == lastIdx + 1).Select(ikvp => ikvp.kvp).First();

                double minStation = Math.Min(x1.Key, x2.Key);
                double dL = x2.Key - x1.Key;
                double dV = x2.Value - x1.Value;

                // Example: with rows 3→10 and 6→4, a length of 4 gives 10 + (4−3)/3 × (−6) = 8.
                return x1.Value + (length - minStation) / dL * dV;
            }
        }
    }
}
