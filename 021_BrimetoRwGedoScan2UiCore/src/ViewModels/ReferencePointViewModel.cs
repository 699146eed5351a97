/*
 * Read-only list entry for a survey reference point: it wraps one ReferencePoint, either given or
 * built from an id, point and optional code, and exposes its id, code and coordinates as flat
 * properties for display.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels
{
    public sealed class ReferencePointViewModel
    {
        private readonly ReferencePoint _referencePoint;

        public ReferencePointViewModel(ReferencePoint rp)
        {
            _referencePoint = rp;
        }

        public ReferencePointViewModel(string id, Point3D point, string? code = null)
        {
            _referencePoint = new ReferencePoint(id, point, code);
        }

        public string Id => _referencePoint.Id;
        public string? Code => _referencePoint.Code;

        public double PointX => _referencePoint.Point.X;
        public double PointY => _referencePoint.Point.Y;
        public double PointZ => _referencePoint.Point.Z;

        /// <summary>
        /// Returns the wrapped object itself, the same instance the first constructor received.
        /// </summary>
        public ReferencePoint GetReferencePoint() => _referencePoint;

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// Returns the string representation of the underlying reference point.
        /// </returns>
        public override string? ToString() => _referencePoint.ToString();
    }
}
