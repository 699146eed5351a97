/*
 * Immutable value that bundles a 3D coordinate with a name, a code and a track annotation type. It
 * holds no logic, and the constructor assigns every field exactly once, so a marker never changes
 * after creation.
 */
using System.Diagnostics.CodeAnalysis;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    [SuppressMessage("ReSharper", "NotAccessedField.Global")]
    [SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global")]
    public readonly struct PointMarker
    {
        public readonly Point3D Coordinate;
        public readonly string Name;
        public readonly string Code;
        public readonly TrackAnnotationType Type;

        public PointMarker(Point3D coordinate, string name, string code, TrackAnnotationType type)
        {
            Coordinate = coordinate;
            Name = name;
            Code = code;
            Type = type;
        }
    }
}
