/*
 * Extends the read-only coordinate-system contract with a setter for the active system, so
 * components given only the base interface can read but not change it.
 */
using Brimeto.Rw.TGL.Wpf;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Services;

public interface IGeodeticCoordinateSystemService : IGeodeticCoordinateSystem
{
    /// <summary>
    /// Sets the given coordinate system as active, expecting also that the associated metadata
    /// were already synchronized into the active project.
    /// </summary>
    void SetActiveCoordinateSystemAndSyncToProject(GeodeticCoordinateSystemViewModel cs);
}
