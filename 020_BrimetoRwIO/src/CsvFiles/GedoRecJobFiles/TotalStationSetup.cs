/*
 * Immutable description of one instrument setup read from a type-0 row, shared by every point
 * measured from it.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public sealed class TotalStationSetup
    {
        public TotalStationSetup(string ptNo, string code, Point3D point, double scale, double orientation, double instrumentHeight
            , TotalStationResectionType resectionType, TotalStationScaleType scaleType, bool isElevationComputed)
        {
            PtNo = ptNo;
            Code = code;
            Point = point;
            // Multiplies only the horizontal offsets of computed prism points.
            Scale = scale;
            // In radians; added to each measured horizontal angle to orient it.
            Orientation = orientation;
            // Added to the Z of every computed prism point.
            InstrumentHeight = instrumentHeight;
            ResectionType = resectionType;
            ScaleType = scaleType;
            IsElevationComputed = isElevationComputed;
        }

        public string PtNo { get; }
        public string Code { get; }
        public Point3D Point { get; }
        public double Scale { get; }
        public double Orientation { get; }
        public double InstrumentHeight { get; }
        public TotalStationResectionType ResectionType { get; }
        public TotalStationScaleType ScaleType { get; }
        public bool IsElevationComputed { get; }

        public override string ToString()
        {
            var pt = string.IsNullOrEmpty(Code) ? $"'{PtNo}'" : $"'{PtNo}' ({Code})";
            // The scale is printed as a percentage with three decimals, so 1.0 shows as about
            // 100.000 %.
            return $"Station {pt} at {Point} with scale {Scale:P3}";
        }
    }
}
