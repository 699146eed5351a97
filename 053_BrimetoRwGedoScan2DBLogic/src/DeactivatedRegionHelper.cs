/*
 * Builds an in-memory deactivated region that describes an axis-aligned rectangle by two opposite
 * corners of the given bounds, tagged with the given type, entry type and entry ID.
 */
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Core;

namespace Brimeto.Rw.GedoScan2.DB.Logic;

/// <summary>
/// Helper class for handling operations related to deactivated regions.
/// </summary>
public static class DeactivatedRegionHelper
{
    /// <summary>
    /// Retrieves a deactivated region constructed from specified bounding coordinates, entry type, entry ID, and type.
    /// </summary>
    /// <param name="bounds">The bounding box coordinates defining the deactivated region.</param>
    /// <param name="entryType">The entry type identifier for the deactivated region, serving as integer representation of <see cref="DeactivatedRegionEntryType"/> enum type.</param>
    /// <param name="entryID">The unique identifier for the entry within the specified entry type.</param>
    /// <param name="type">The type of deactivated region.</param>
    /// <returns>A <see cref="DeactivatedRegion"/> object representing the deactivated region.</returns>
    public static DeactivatedRegion GetDeactivatedRegion(Bounds2D bounds, int entryType, long entryID, int type)
    {
        var deactivatedRegion = new DeactivatedRegion
        {
            Type = type,
            EntryID = entryID,
            EntryType = entryType,
            DeactivatedRegionsPoints = new List<DeactivatedRegionsPoint>()
        };

        // The rectangle is kept as two diagonal corners rather than four. For bounds X 0..10 and Y
        // 0..5, the first corner is (0,5), which is minimum X with maximum Y.
        var deactivatedRegionsPoint1 = new DeactivatedRegionsPoint
        {
            DbCoordinate = new DBCoordinate2D(bounds.MinX, bounds.MaxY)
        };

        // The opposite corner, maximum X with minimum Y, becomes (10,0) for the same bounds.
        var deactivatedRegionsPoint2 = new DeactivatedRegionsPoint
        {
            DbCoordinate = new DBCoordinate2D(bounds.MaxX, bounds.MinY)
        };

        // The order of insertion fixes the list order, so the (MinX, MaxY) corner always comes
        // before the (MaxX, MinY) corner.
        deactivatedRegion.DeactivatedRegionsPoints.Add(deactivatedRegionsPoint1);
        deactivatedRegion.DeactivatedRegionsPoints.Add(deactivatedRegionsPoint2);

        return deactivatedRegion;
    }
}
