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
        Axis,

        /// <summary>
        /// The top of the rail.
        /// </summary>
        RailTop,

        /// <summary>
        /// The edge of a detected object.
        /// </summary>
        Edge,

        /// <summary>
        /// The intersection with the ground.
        /// </summary>
        Intersection,

        /// <summary>
        /// The picked point itself.
        /// </summary>
        PickingResult,

        /// <summary>
        /// The start of the object.
        /// </summary>
        Start,

        // other spellings used by callers
        TrackAlignmentReferencePoint = Center,
        OnCenterline = Center,
        ProjectedPointPerpendicularToAlignment = Center,
        ProjectedPointOnAlignmentAxis3D = Axis,
    }
}
