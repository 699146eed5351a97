/*
 * Gives read access to the active geodetic coordinate system, raises an event whenever it is set
 * or reset, and creates transformers.
 */
using System;
using Brimeto.Rw.TGL.Transforms;
using Brimeto.Rw.TGL.Wpf;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Services;

/// <summary>
/// ActiveCoordinateSystem and CreateTransformer may both yield null, so callers must handle the
/// case of no active system.
/// </summary>
public interface IGeodeticCoordinateSystem
{
    /// <summary>
    /// Gets the currently active coordinate system, or null if there is none.
    /// </summary>
    GeodeticCoordinateSystemViewModel? ActiveCoordinateSystem { get; }

    /// <summary>
    /// Called whenever the active coordinate system is (re-)set.
    /// </summary>
    event EventHandler<GeodeticCoordinateSystemChangedEventArgs>? ActiveCoordinateSystemChanged;

    /// <summary>
    /// Creates a new instance of a <see cref="GeodeticCoordinateTransformer"/>.
    /// </summary>
    GeodeticCoordinateTransformer? CreateTransformer();
}
