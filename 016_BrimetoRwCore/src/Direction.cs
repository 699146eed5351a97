namespace Brimeto.Rw.Core
{
    /// <summary>
    ///     Specifies if the track chainage is increasing or decreasing in the direction of movement.
    ///     The ascending direction is where ever the chainage is "up".
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Unknown digitization direction.
        /// </summary>
        Unknown,

        /// <summary>
        /// In the direction of the digitation.
        /// </summary>
        Ascending,

        /// <summary>
        /// Against the direction of the digitization.
        /// </summary>
        Descending,

        /// <summary>
        /// Along a line from a point to its end (crop direction of the overhead-line edit).
        /// </summary>
        North,

        /// <summary>
        /// Along a line from its start to a point (crop direction of the overhead-line edit).
        /// </summary>
        South,

        Up = Ascending,
        Ahead = Ascending,
        Forward = Ascending,
        Backward = Descending,
        Decrease = Descending,
        Ignore = Unknown,
        Undefined = Unknown,
        /// <summary>Chainage increasing with the travel direction (trolley chainage items).</summary>
        Cw = Ascending
    }

}
