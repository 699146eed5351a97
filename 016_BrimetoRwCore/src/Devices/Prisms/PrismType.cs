/*
 * Lists the prism types; some carry a default prism constant attribute and some are marked as
 * using an ID.
 */
using System.Linq;
using Brimeto.Rw.Core.Devices.Prisms.Enums;

namespace Brimeto.Rw.Core.Devices.Prisms
{
    /// <summary>
    /// Defines the type of a prism.
    /// Old values 1-3 are used for compatibility to Audops prisms (direct reflect, target default and plane to sphere).
    /// Prism 4 has to be read from a device with a raumScan-title.
    /// And needs to be manually added to new ExtendedDBs.
    /// </summary>

    public enum PrismType
    {
        [DefaultPrismConstant(0)] DirectReflex,
        /// <summary>
        /// Value 1, with no default prism constant attribute.
        /// </summary>
        Target_Default,
        [DefaultPrismConstant(0.0020)] Brimeto360_BrimetoSSeries = 3,
        /// <summary>
        /// Value 4, the member after 3, which carries both an ID marker and a default constant of
        /// 0.0100.
        /// </summary>
        [UsesID] [DefaultPrismConstant(0.0100)] BrimetoMultitrack,
        [UsesID] BrimetoRwActivePrism = 100,
        /// <summary>
        /// Value 101, the member after the active prism's 100.
        /// </summary>
        [DefaultPrismConstant(0.0100)] BrimetoMultitrackPassive
    };
}
