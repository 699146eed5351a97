/*
 * Map tile layer of the OxyPlot extensions library (absent from the repo; written from its
 * callers): the street map or the satellite imagery.
 */
namespace Brimeto.Rw.OxyPlotExtensions;

public enum MapTileType
{
    Map,
    Satellite
}
