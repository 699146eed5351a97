/*
 * Where an edge or a point lies relative to a BspTree splitting line, and where a point lies
 * relative to the polygon the tree describes.
 */
namespace Brimeto.Rw.Core.Trees.BspTree
{
    /// <summary>
    /// Position of an edge (or point) relative to a splitting line
    /// </summary>
    public enum EdgeLineClassification
    {
        Coincident,
        Positive,
        Negative,
        Crosses,
    }

    /// <summary>
    /// Position of a point relative to a polygon
    /// </summary>
    public enum PointPosition
    {
        Inside,
        Outside,
        OnThePolygon,
    }
}
