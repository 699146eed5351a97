/*
 * Replacement for the alignment records of the absent survey engine (SurvComCE.CAlignmStruct):
 * one horizontal element, one vertical intersection point, one cant point and one gauge
 * widening point, as the design files (.tdt, .hdt, .udt, .spa) hold them. Bearings are in
 * radians. The element codes are the integers written in the files; the numbers are this
 * replacement's own (nothing in the repository fixes them), with 0 for the straight that the
 * all-zero first line of a .tdt file stands for.
 */
namespace SurvComCE.CAlignmStruct
{
    public enum AlignmentElement
    {
        LINE = 0,
        CIRCLE = 1,
        CLOTHOIDS = 2,
        CLOTHOIDS2 = 3,
        KUBGRAD1 = 4,
        KUBGRAD2 = 5,
        KUBGRAD3 = 6,
        KUBGRAD4 = 7,
        KUBGRAD5 = 8,
        HELMERT = 9,
        TRANSITION = 10,
        EQULITYLONG = 11,
        EQULITYSHORT = 12,
        EQUITYGAP = 13,
        EulerianClothoid = 14,
        STRAIGHT = 15,
        Curve = 16,
        CubicTransition = 17,
        HelmertTransition = 18,
        BlochTransition = 19,
        CubicParabola = 20,
        SinusoidalTransition = 21,
        ParabolicTransition = 22,
        BloskeTransition = 23,
        TEXT = 98,
        SENDE = 99
    }

    public class HorAlignment
    {
        public double Station;
        public double East;
        public double North;
        public double Bearing;
        public AlignmentElement Element;
        public double Length;
        public double Parameter;
        public double StartRadius;
        public double Endradius;

        public HorAlignment()
        {
        }

        public HorAlignment(double station, double east, double north, double bearing, AlignmentElement element,
            double length, double startRadius, double endRadius)
        {
            Station = station;
            East = east;
            North = north;
            Bearing = bearing;
            Element = element;
            Length = length;
            StartRadius = startRadius;
            Endradius = endRadius;
        }
    }

    public class VertAlignment
    {
        public double Station;
        public double Height;
        public double Radius;

        public VertAlignment()
        {
        }

        public VertAlignment(double station, double height, double radius)
        {
            Station = station;
            Height = height;
            Radius = radius;
        }
    }

    public class CantAlignment
    {
        public double Station;
        public double LateralDistanceLeft;
        public double CantLeft;
        public double LateralDistanceRight;
        public double CantRight;
        public AlignmentElement Element;

        public CantAlignment()
        {
        }

        public CantAlignment(double station, double cantLeft, double lateralDistanceLeft, double cantRight,
            double lateralDistanceRight, AlignmentElement element)
        {
            Station = station;
            CantLeft = cantLeft;
            LateralDistanceLeft = lateralDistanceLeft;
            CantRight = cantRight;
            LateralDistanceRight = lateralDistanceRight;
            Element = element;
        }
    }

    public class GaugeExpansion
    {
        public double Station;
        public double ExpansionLeft;
        public double ExpansionRight;
    }
}
