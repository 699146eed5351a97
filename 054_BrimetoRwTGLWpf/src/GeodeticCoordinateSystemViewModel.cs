/*
 * Read-only wrapper around a non-null geodetic coordinate system that exposes its name, zone,
 * record, EPSG code, datum, ellipsoid and geoid as flat properties for data binding, and uses the
 * wrapped system's own text for ToString.
 */
using System;

namespace Brimeto.Rw.TGL.Wpf;

public class GeodeticCoordinateSystemViewModel
{
	public GeodeticCoordinateSystemViewModel(CoordinateSystems.GeodeticCoordinateSystem system)
	{
		// Rejecting null here lets every forwarding getter below use the system without checks.
		GeodeticCoordinateSystem = system ?? throw new ArgumentNullException(nameof(system));
	}

    public CoordinateSystems.GeodeticCoordinateSystem GeodeticCoordinateSystem { get; }

    #region convenience properties

    public string SystemName => GeodeticCoordinateSystem.SystemName;
    public string ZoneName => GeodeticCoordinateSystem.ZoneName;
    public string RecordName => GeodeticCoordinateSystem.RecordName;
	public CoordinateSystems.EPSG EpsgCode => GeodeticCoordinateSystem.EPSG;
	public CoordinateSystems.GeodeticDatum Datum => GeodeticCoordinateSystem.Datum;
	public CoordinateSystems.Ellipsoid Ellipsoid => GeodeticCoordinateSystem.Ellipsoid;
	public CoordinateSystems.Geoid Geoid => GeodeticCoordinateSystem.Geoid;

    public override string ToString()
    {
        return GeodeticCoordinateSystem.ToString();
    }

    #endregion
}
