/*
 * Numeric codes naming how a point was measured; 4 and 5 are not defined.
 */
namespace Brimeto.Rw.GedoOffice.DbAdapter;

public enum ImuPointMeasurementType {
    Undefined = 0,
    Profiler = 1,
    Coordinate = 2,
    Gnss = 3,
    RelativeCoordinate = 6,
    TotalStationProfilerMeasurement = 7,
    TotalStationSetupMeasurement = 8,
}
