namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents a geographic bounding box defined by minimum and maximum latitude and longitude values.
    /// </summary>
    /// <remarks>A bounding box is commonly used to specify the spatial extent of a map area, region of interest,
    /// or geographic query. All properties are init-only, so they can only be set during construction or
    /// object initialization.</remarks>
    public class BoundingBox(double minX, double minY, double maxX, double maxY)
    {
        /// <summary>
        /// Gets the minimum bound along the first axis of the bounding box.
        /// </summary>
        public double MinX { get; init; } = minX;
        /// <summary>
        /// Gets the minimum value for the second axis of the bounding box.
        /// </summary>
        public double MinY { get; init; } = minY;
        /// <summary>
        /// Gets the maximum bound along the first axis of the bounding box.
        /// </summary>
        public double MaxX { get; init; } = maxX;
        /// <summary>
        /// Gets the maximum value for the Y-axis boundary of the shape or region.
        /// </summary>
        public double MaxY { get; init; } = maxY;
    }
}
