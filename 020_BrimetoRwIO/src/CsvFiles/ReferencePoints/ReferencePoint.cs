/*
 * Holds a named 3D reference point with an optional code. The constructor rejects a null or empty
 * id and an undefined point. It trims the id and the code and turns a null code into an empty
 * string, so Code is never null once the object exists.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.ReferencePoints
{
    public class ReferencePoint
    {
        public ReferencePoint(string id, Point3D point) : this(id, point, null) {}
        public ReferencePoint(string id, Point3D point, string? code) {
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentException("Id is null/empty");
            }
            if (point.IsUndefined) {
                throw new ArgumentException($"point is undefined: {point}");
            }
            
            Id    = id.Trim();
            Point = point;

            Code = code?.Trim() ?? string.Empty;
        }

        public string    Id    { get; }        // target name of reference point
        public Point3D   Point { get; }        // target coordinates
        public string    Code  { get; }        // target code, may be blank

        /// <summary>
        /// With code "K1", this prints "P7 (K1) " followed by the point; an empty code drops the
        /// parentheses.
        /// </summary>
        public override string ToString() {
            return string.IsNullOrEmpty(Code)
                ? string.Format("{0} {1}", Id, Point)
                : string.Format("{0} ({1}) {2}", Id, Code, Point);
        }

    }

}
