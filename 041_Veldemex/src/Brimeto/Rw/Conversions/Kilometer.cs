/*
 * Splits a chainage in metres into whole kilometres and a remainder of whole metres, then renders
 * them as kilometre-post text such as 1+234. The constructor computes both parts once through
 * Init. The properties expose the stored parts, and KilometerString builds the text from them. The
 * static helper does both steps in one call.
 */
using System;

namespace Brimeto.Rw.Conversions
{
    public class Kilometer
    {
        /// <summary>
        /// Represents a kilometer post. 
        /// Therefore it carries two informations: The number of kilometers, and the rest in meters 
        /// Example: 1234.56 is 1+234.56
        /// </summary>

        private int _Km;
        private int _KmRest;
        private double _Chainage = double.NaN;

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="chainage">double-value representation for kilometer-string. "1234.0" for "1+234.000"</param>
        public Kilometer(double chainage)
        {
            this.Init(chainage);
        }

        private void Init(double chainage)
        {
            _Chainage = chainage;
            // Negative chainages round toward zero so the remainder stays positive: -1234.56 gives
            // Ceiling(-1.23456) = -1 and a rest of |-1234.56 + 1000| = 234.56, truncated to 234.
            if (_Chainage < 0)
            {
                _Km = (int)(Math.Ceiling(_Chainage / 1000));
                _KmRest = (int)(Math.Abs(_Chainage - (int)(Math.Ceiling(_Chainage / 1000) * 1000)));
            }
            else 
            { 
                // For a non-negative chainage, 1234.56 gives Km 1 and a rest of (int)234.56 = 234;
                // fractions of a metre are dropped, not rounded.
                _Km = (int)(Math.Floor(_Chainage / 1000));
                _KmRest = (int)(_Chainage - ((int)(Math.Floor(_Chainage / 1000)) * 1000));
            }
        }

        /// <summary>
        /// Chainage as fractioned double
        /// </summary>
        public double Chainage
        {
            get { return _Chainage; }
        }

        /// <summary>
        /// Station KM
        /// </summary>
        public int Km
        {
            get { return _Km; }
        }
        /// <summary>
        /// Remaining-Meters after KM decimal point
        /// </summary>
        public int KmRest
        {
            get { return _KmRest; }
        }

        /// <summary>
        /// Pads the metre part to at least three digits, so 1005 becomes 1+005.
        /// </summary>
        public string KilometerString()
        {
            return  KilometerString(3);
        }

        public string KilometerString(int padWidth)
        { 
            string strKilometer = "";
            /// Format the string
            if (_Chainage < 0)
            {
                strKilometer = _Km.ToString();
                // Between 0 and -1000 the kilometre part is 0 and prints without a sign, so a
                // minus is added here: -234.5 gives -0+-234.
                if (!strKilometer.StartsWith("-"))
                {
                    strKilometer = "-" + strKilometer;
                }
                // Negative posts carry a minus on both parts, e.g. -1234.56 gives -1+-234;
                // padWidth only pads and never shortens a longer remainder.
                strKilometer = strKilometer + "+-" + _KmRest.ToString().PadLeft(padWidth, '0');
            }
            else
            {                
                strKilometer = _Km.ToString();
                strKilometer = strKilometer + "+" + _KmRest.ToString().PadLeft(padWidth, '0');
            }
            return strKilometer;
        }

        private string KilometerString_orig(int padWidth)
        {
            string strKilometer = "";
            /// And format the string
            if (_Chainage < 0)
            {
                strKilometer = ((int)(Math.Ceiling(_Chainage / 1000))).ToString();
                if (!strKilometer.StartsWith("-"))
                {
                    strKilometer = "-" + strKilometer;
                }
                strKilometer = strKilometer + "+-" + ((int)(Math.Abs(_Chainage - (int)(Math.Ceiling(_Chainage / 1000)) * 1000))).ToString().PadLeft(padWidth, '0');
            }
            else
            {                
                strKilometer = ((int)(Math.Floor(_Chainage / 1000))).ToString();
                strKilometer = strKilometer + "+" + ((int)(_Chainage - ((int)(Math.Floor(_Chainage / 1000))) * 1000)).ToString().PadLeft(padWidth, '0');
            }
            return strKilometer;

        }

        /// <summary>
        /// Builds a temporary Kilometer and returns its three-digit text.
        /// </summary>
        public static string ConvertToKilometerString(double chainage)
        {
            Kilometer k = new Kilometer(chainage);
            return k.KilometerString();
        }
    }
}
