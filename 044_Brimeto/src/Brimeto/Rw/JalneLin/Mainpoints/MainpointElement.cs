/*
 * Describes one main point of an alignment: its chainage, its geometric chainage, its main point
 * type and the class of alignment it belongs to. It can be built directly or from an
 * ELEMENT_HPTPKT, with the enum values converted by their integer values.
 */
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Mainpoints
{
    public class MainpointElement
    {
        /// <summary>
        /// Class-only form: both chainages are NaN and the type is NONE.
        /// </summary>
        public MainpointElement(MainpointClass mpClass)
            : this(Double.NaN, Double.NaN, MainpointType.NONE, mpClass)
        {
        }

        public MainpointElement(double chainage, double chainageGeom, MainpointType mpType, MainpointClass mpClass)
        {
            this.Chainage = chainage;
            this.ChainageGeom = chainageGeom;
            this.MainpointClass = mpClass;
            this.MainpointType = mpType;
        }

        /// <summary>
        /// Reads station, geometric station and type from the element, and derives the class from
        /// the alignment type.
        /// </summary>
        internal MainpointElement(SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT hp, ASTCalc.CGedoCalc.ALIGNMENT_TYPE alignType)
            : this(hp.station, hp.stationgeom, ConvertMainpointType.ToMainpointType(hp.typ), ConvertMainpointClass.ToMainpointClass(alignType))
        {
        }

        public double Chainage { get; set; }
        public double ChainageGeom { get; set; }
        public MainpointType MainpointType { get; set; }
        public MainpointClass MainpointClass { get; set; }

        /// <summary>
        /// Chainage is printed with four decimals, for example "123.4500 Type:… Class:…".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} Type:{1} Class:{2}", Chainage.ToString("F4"), MainpointType.ToString(), MainpointClass.ToString());
        }
    }
}
