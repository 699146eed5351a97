/*
 * Pairs one stored satellite fix point with the position of the same name in a new point list, so
 * the difference between the two can be shown. Create looks the point up by name and picks the
 * constructor; a point without a match keeps an undefined updated position.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate;

public sealed partial class UpdateGnssCoordinatesEntry
{
    private readonly GNSSStationaryPoint _gnssData;
    private readonly Point3D _oldPosition;
    private readonly Point3D _updatedPosition;

    public static UpdateGnssCoordinatesEntry Create(GNSSStationaryPoint gnssData, IReadOnlyDictionary<string, Point3D> newPoints)
    {
        // Matching uses the dictionary's own key comparison on the point name, so a name spelled
        // differently in the new list counts as unmatched.
        return !newPoints.TryGetValue(gnssData.Name, out Point3D updatedPosition)
                            ? new UpdateGnssCoordinatesEntry(gnssData)
                            : new UpdateGnssCoordinatesEntry(gnssData, updatedPosition);
    }

    public UpdateGnssCoordinatesEntry(GNSSStationaryPoint gnssData)
    {
        (_gnssData, _oldPosition) = (gnssData, gnssData.Measurement.Position);
        _updatedPosition = Point3D.Undefined;
    }

    public UpdateGnssCoordinatesEntry(GNSSStationaryPoint gnssData, Point3D updatedPosition) : this(gnssData)
    {
        _updatedPosition = updatedPosition;
    }

    /// <summary>
    /// Deltas are old minus new: stored X 100.00 and new X 99.98 give DeltaX 0.02. Without a match
    /// the updated position is undefined, so read these only for matched entries.
    /// </summary>
    public string PtNo => _gnssData.Name;

    /// <summary>
    /// True when the new point list held a position of the same name.
    /// </summary>
    public bool IsValid => !_updatedPosition.IsUndefined;

    public double DeltaX => _oldPosition.X - _updatedPosition.X;

    public double DeltaY => _oldPosition.Y - _updatedPosition.Y;

    public double DeltaZ => _oldPosition.Z - _updatedPosition.Z;

    public override string ToString()
    {
        return !IsValid ? ("'" + PtNo + "' without match!") : ($"'{PtNo}' delta {new Vector3D(_oldPosition, _updatedPosition)}");
    }
}
