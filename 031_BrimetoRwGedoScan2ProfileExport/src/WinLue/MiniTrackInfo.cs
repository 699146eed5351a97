/*
 * Holds one alignment element of a mini track as rounded integers and formats it as one entry of
 * the mini track text. It also answers whether a station lies within [start, start + length]. Its
 * two null-tolerant comparisons are folded by MiniTrackFactory over the element list to find the
 * sharpest radius and the largest cant.
 */
using System;
using System.Text;

namespace Brimeto.Rw.GedoScan2.Profile.Export.WinLue
{
    public class MiniTrackInfo
    {
        private const char Separator1 = '*';
        private const char Separator2 = ',';

        private readonly int _type;
        private readonly int _length;
        private readonly int _radius1;
        private readonly int _radius2;
        private readonly int _cant1;
        private readonly int _cant2;

        public MiniTrackInfo(double internalStation, int type, int length, int radius1, int radius2, int cant1, int cant2)
        {
            InternalStation = internalStation;
            _type = type;
            _length = length;
            _radius1 = radius1;
            _radius2 = radius2;
            _cant1 = cant1;
            _cant2 = cant2;
        }

        public double InternalStation { get; }

        public int SmallestRadius
        {
            get
            {
                // A zero radius is ignored. Of the two remaining radii, the signed value with the
                // smaller magnitude is returned, so −600 and 800 give −600. When both are zero,
                // int.MaxValue is returned.
                if (_radius1 != 0 && _radius2 != 0)
                {
                    var r1 = Math.Abs(_radius1);
                    var r2 = Math.Abs(_radius2);

                    return r1 < r2 ? _radius1 : _radius2;
                }

                if (_radius1 != 0) return _radius1;
                return _radius2 != 0 ? _radius2 : int.MaxValue;
            }
        }

        /// <summary>
        /// Compares by magnitude but returns the signed value. On equal magnitudes the second cant
        /// wins, so 60 and −60 give −60.
        /// </summary>
        public int LargestCant => Math.Abs(_cant1) > Math.Abs(_cant2) ? _cant1 : _cant2;

        public bool ContainsInternalStation(double internalStation)
        {
            return InternalStation <= internalStation && internalStation <= InternalStation + _length;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(_type);
            sb.Append(Separator1);
            sb.Append(_length);
            sb.Append(Separator1);
            // The second radius and cant are written only if either pair differs. A constant
            // element gives 3*120*800*60, while a varying one gives 2*80*0,800*0,60.
            var useSecondValue = (_radius1 != _radius2) || (_cant1 != _cant2);
            sb.Append(_radius1);
            if (useSecondValue)
            {
                sb.Append(Separator2);
                sb.Append(_radius2);
            }

            sb.Append(Separator1);
            sb.Append(_cant1);
            if (useSecondValue)
            {
                sb.Append(Separator2);
                sb.Append(_cant2);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Determines the track info with smaller radius of the two given arguments
        /// </summary>
        /// <param name="el1">the first track element</param>
        /// <param name="el2">the second track element</param>
        /// <returns>a track info with smaller radius, the first given track if the second one is null (and the first not) or null if both arguments are null</returns>
        public static MiniTrackInfo? GetElementWithSmallerRadius(MiniTrackInfo? el1, MiniTrackInfo? el2)
        {
            // A missing element and an element with no radius (int.MaxValue) count the same, so
            // the result is null when neither has a radius. Ties go to el2, which in
            // MiniTrackFactory's fold is the element already kept.
            var r1 = el1 != null ? Math.Abs(el1.SmallestRadius) : int.MaxValue;
            var r2 = el2 != null ? Math.Abs(el2.SmallestRadius) : int.MaxValue;

            if (r1 == int.MaxValue && r2 == int.MaxValue) return null;

            return r2 <= r1 ? el2 : el1;
        }

        /// <summary>
        /// Determines the track info with larger cant of the two given arguments
        /// </summary>
        /// <param name="el1">the first track element</param>
        /// <param name="el2">the second track element</param>
        /// <returns>a track info with larger cant, the first given track if the second one is null (and the first not) or null if both arguments are null</returns>
        public static MiniTrackInfo? GetElementWithLargerCant(MiniTrackInfo? el1, MiniTrackInfo? el2)
        {
            // Magnitudes are never negative, so −1 marks a null argument. Ties go to el2, and a
            // single non-null element wins even with zero cant.
            var c1 = el1 != null ? Math.Abs(el1.LargestCant) : -1;
            var c2 = el2 != null ? Math.Abs(el2.LargestCant) : -1;

            if (c1 == -1 && c2 == -1) return null;

            return c1 > c2 ? el1 : el2;
        }
    }
}
