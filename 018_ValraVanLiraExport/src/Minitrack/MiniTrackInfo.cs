/*
 * Holds one alignment element for the mini-track: its stations, type, rounded length, and radius
 * and cant at the start and end. It also writes the element's text block. The static pickers let
 * CreateMiniTrack keep a running smallest-radius element and a running largest-cant element while
 * it walks the elements in order.
 */
using System;
using System.Text;

namespace ValraVan.LiraExport.Minitrack
{
    public class MiniTrackInfo
    {
        private const char Separator1 = '*';
        private const char Separator2 = ',';

        /// <summary>
        /// Shorter constructor for an element whose radius and cant do not change along its length.
        /// </summary>
        public MiniTrackInfo(double localStation, double internalStation, int type, int length, int radius, int cant)
            : this(localStation, internalStation, type, length, radius, radius, cant, cant)
        {
        }

        public MiniTrackInfo(double localStation, double internalStation, int type, int length, int radius1, int radius2, int cant1,
            int cant2)
        {
            LocalStation = localStation;
            InternalStation = internalStation;
            Type = type;
            Length = length;
            Radius1 = radius1;
            Radius2 = radius2;
            Cant1 = cant1;
            Cant2 = cant2;
        }

        public double LocalStation { get; private set; }
        public double InternalStation { get; private set; }
        public int Type { get; private set; }
        public int Length { get; private set; }
        public int Radius1 { get; private set; }
        public int Radius2 { get; private set; }
        public int Cant1 { get; private set; }
        public int Cant2 { get; private set; }

        /// <summary>
        /// Returns the signed radius with the smaller magnitude. -500 and 800 give -500, while 0
        /// and 800 give 800. When both are zero the result is int.MaxValue, which the pickers treat
        /// as "no radius".
        /// </summary>
        public int SmallestRadius
        {
            get
            {
                // ignore zero ( = tangent)
                if (Radius1 != 0 && Radius2 != 0)
                {
                    int radius1 = Math.Abs(Radius1);
                    int radius2 = Math.Abs(Radius2);
                    return radius1 < radius2 ? Radius1 : Radius2;
                }

                if (Radius1 != 0)
                    return Radius1;
                if (Radius2 != 0)
                    return Radius2;

                // any curve with radius 0?
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Returns the signed cant with the larger magnitude, and a tie returns Cant2. -120 and 80
        /// give -120.
        /// </summary>
        public int LargestCant
        {
            get { return Math.Abs(Cant1) <= Math.Abs(Cant2) ? Cant2 : Cant1; }
        }

        public bool ContainsInternalStation(double internalStation)
        {
            // Both ends are inclusive and Length is the rounded whole number, so neighbouring
            // elements share their boundary station.
            return InternalStation <= internalStation && internalStation <= InternalStation + Length;
        }

        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append(Type);
            str.Append(Separator1);
            str.Append(Length);
            str.Append(Separator1);
            // A change in either radius or cant writes both pairs. Radii 600 and 600 with cants 0
            // and 90 give "600,600*0,90".
            bool radiusChange = Radius1 != Radius2 || Cant1 != Cant2;
            str.Append(Radius1);
            if (radiusChange)
            {
                str.Append(Separator2);
                str.Append(Radius2);
            }
            str.Append(Separator1);
            str.Append(Cant1);
            if (radiusChange)
            {
                str.Append(Separator2);
                str.Append(Cant2);
            }
            return str.ToString();
        }

        public static MiniTrackInfo GetElementWithSmallerRadius(MiniTrackInfo el1, MiniTrackInfo el2)
        {
            // Compares magnitudes, and a null element counts as int.MaxValue. null is returned
            // only when neither element has a nonzero radius. On a tie el2 wins, and
            // CreateMiniTrack passes its running pick as el2.
            var radius1 = el1 != null ? Math.Abs(el1.SmallestRadius) : int.MaxValue;
            var radius2 = el2 != null ? Math.Abs(el2.SmallestRadius) : int.MaxValue;
            if (radius1 == int.MaxValue && radius2 == int.MaxValue)
                return null;
            return radius1 < radius2 ? el1 : el2;
        }

        public static MiniTrackInfo GetElementWithLargerCant(MiniTrackInfo el1, MiniTrackInfo el2)
        {
            // A null element counts as -1, so any real element, even one with zero cant, beats it.
            // On a tie el2 wins, which keeps CreateMiniTrack's earlier pick.
            var cant1 = el1 != null ? Math.Abs(el1.LargestCant) : -1;
            var cant2 = el2 != null ? Math.Abs(el2.LargestCant) : -1;
            if (cant1 == -1 && cant2 == -1)
                return null;
            return cant1 <= cant2 ? el2 : el1;
        }
    }
}
