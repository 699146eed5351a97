/*
 * Casts a HAUPTPKTBEZ to MainpointType through its integer value, so both enums must share the
 * same numbers.
 */
using static SurvComCE.Berechnung.CTrasse;
using System;

namespace Brimeto.Rw.JalneLin.Mainpoints
{
    public class ConvertMainpointType
    {
        public static MainpointType ToMainpointType(HAUPTPKTBEZ mp)
        {
            return (MainpointType)Enum.ToObject(typeof(MainpointType), Convert.ToInt32(mp));
        }
    }
}
