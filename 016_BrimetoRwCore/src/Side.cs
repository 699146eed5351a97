namespace Brimeto.Rw.Core
{
    /// <summary>
    /// Side in driving direction.
    /// </summary>
    public enum Side
    {
        /// <summary>
        /// Unknown driving direction.
        /// </summary>
        Unknown,

        /// <summary>
        /// Left side during driving.
        /// </summary>
        Left,

        /// <summary>
        /// Right side driving.
        /// </summary>
        Right,

        /// <summary>
        /// Other spellings used by callers: no side known.
        /// </summary>
        None = Unknown,
        Undefined = Unknown,
        Back = Unknown,
        LEFT = Left,
        RIGHT = Right,
        LeftSide = Left,
        RightSide = Right,
    }

}
