/*
 * Describes a measuring trolley that carries other devices through its connectors. It exposes
 * direction and side references relative to movement and chainage, its position and direction, and
 * track values such as gauge, cant base, inclination and gradient. It also builds transforms
 * between its origin and a chosen abscissa, ordinate and coordinate system.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Units;

using System;

namespace Brimeto.Rw.Core.Devices.Trolleys
{
	public interface ITrolley : IPickUper
	{
        string Name { get; }
        Version Version { get; }
        /// <summary>
        /// Direction of movement relative to the track's digitization direction.
        /// </summary>
        Direction Chainage { get; set; }

        /// <summary>
        /// The fixed side, height reference and position reference are each held twice, once
        /// relative to movement and once relative to chainage.
        /// </summary>
        Side FixedSideMovement { get; set; }
        Side FixedSideChainage { get; set; }

        /// <summary>
        /// The height reference of the trolley.
        /// </summary>
        Side HeightReferenceMovement { get; set; }
        Side HeightReferenceChainage { get; set; }

        Side PositionReferenceMovement { get; set; }
        Side PositionReferenceChainage { get; set; }

        Point3D TotalPosition { get; }
        Vector3D DirectionVector { get; }
        double North { get; }
        double East { get; }
        double Elevation { get; }
        double CantBase { get; set; }
        double ReferenceGauge { get; set; }
        double GaugeValue { get; set; }
        Angle InclinationValue { get; set; }
        Angle GradientValue { get; set; }
        double Superelevation { get; }

        AffineTransform3D CreateTransformationMatrixFromOrigin(Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem);
        AffineTransform3D CreateTransformationMatrixToOrigin(Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem);

        Point3D ConvertFromOrigin(Point3D point, Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem);
        Point3D ConvertToOrigin(Point3D point, Abscissa abscissa, Ordinate ordinate, CoordinateSystem coordinateSystem);

        /// <summary>
        /// Looks up the connector point that a given device is attached to.
        /// </summary>
        PickUpPoint FindPupByDevice(IDevice device);
    }
}
