using Brimeto.Rw.Core.VectorMath;


namespace Brimeto.Rw.Core.Devices.Tribrachs
{
    /// <summary>
    /// A tribach device.
    /// </summary>
    public interface ITribrach : IPickUpee, IPickUper
    {
        /// <summary>
        /// The height of the tribach to be placed on.
        /// </summary>
        double DhLower { get; }

        /// <summary>
        /// The height of the tribach to be placed on.
        /// </summary>
        double DhUpper { get; }

        /// <summary>
        /// Polynomial a of the tribach movement.
        /// </summary>
        double PolyA { get; }

        /// <summary>
        /// Polynomial b of the tribach movement.
        /// </summary>
        double PolyB { get; }

        /// <summary>
        /// Polynomial c of the tribach movement.
        /// </summary>
        double PolyC { get; }

        /// <summary>
        /// The pick up point of this Tribrach
        /// </summary>
        PickUpPoint PupExtension { get; }
    }
}
