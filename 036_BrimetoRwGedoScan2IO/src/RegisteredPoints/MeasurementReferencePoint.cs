namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints
{
    /// <summary>
    /// The type of the <see cref="MeasurementReferencePoint"/>.
    /// </summary>
    public enum MeasurementReferencePoint
    {
        /// <summary>
        /// The center (default).
        /// </summary>
        Center = 0,

        /// <summary>
        /// The axis.
        /// </summary>
        Axis
    }
}
