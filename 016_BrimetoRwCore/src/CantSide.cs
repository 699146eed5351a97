namespace Brimeto.Rw.Core
{
    /// <summary>
    /// Which rail is up.
    /// </summary>
    public enum CantSide
    {
        /// <summary>
        /// No information.
        /// </summary>
        None,

        /// <summary>
        /// left rail is up.
        /// </summary>
        Left,

        /// <summary>
        /// Right rail is up.
        /// </summary>
        Right,

        /// <summary>
        /// Both rail are up.
        /// </summary>
        Both
    }

}
