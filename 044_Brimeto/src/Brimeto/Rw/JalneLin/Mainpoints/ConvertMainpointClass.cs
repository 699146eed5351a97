/*
 * Converts the alignment type to MainpointClass by integer value, so the two enums must keep
 * matching numeric values.
 */
using static SurvComCE.Berechnung.CTrasse;
using System;

namespace Brimeto.Rw.JalneLin.Mainpoints
{
    public class ConvertMainpointClass
    {
        public static MainpointClass ToMainpointClass(ASTCalc.CGedoCalc.ALIGNMENT_TYPE alignmentType)
        {
            return (MainpointClass)Enum.ToObject(typeof(MainpointClass), Convert.ToInt32(alignmentType));
        }
    }
}
