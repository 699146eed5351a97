/*
 * Names what each column of an imported text file holds, and gives a helper that treats the two
 * cant sign conventions as one group. NotSet is declared last, so default(ImportColumnUsage) and
 * an unassigned field are Chainage, not NotSet. Code that needs an uninitialized marker must
 * assign NotSet explicitly.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
    /// <summary>
    /// Identifies the content in an imported text column
    /// </summary>
    public enum ImportColumnUsage
    {
        /// <summary>
        /// Indicates a chainage (distance) column
        /// </summary>
        Chainage,

        /// <summary>
        /// Indicates a Northing column
        /// </summary>
        Northing,

        /// <summary>
        /// Indicates an Easting column
        /// </summary>
        Easting,

        /// <summary>
        /// Indicates a Station column
        /// </summary>
        Station,

        /// <summary>
        /// Indicates an Elevation column
        /// </summary>
        Elevation,

        /// <summary>
        /// Indicates a positive-on-the-right Cant column
        /// </summary>
        CantPositiveOnTheRight,

        /// <summary>
        /// Indicates a positive-on-the-left Cant column
        /// </summary>
        CantPositiveOnTheLeft,

        /// <summary>
        /// Indicates a Code column
        /// </summary>
        Code,

        /// <summary>
        /// Indicates to ignore the content of the column
        /// </summary>
        Ignore,
        
        /// <summary>
        /// Indicates a Quality column
        /// </summary>
        Quality,

        /// <summary>
        /// Uninitialized
        /// </summary>
        NotSet
    }

    public static class ImportColumnUsageExtensions
    {
        /// <summary>
        /// True for either cant sign convention, so callers can find a cant column whichever sign
        /// it uses; Ignore, NotSet and every other usage return false.
        /// </summary>
        public static bool IsCant(this ImportColumnUsage usage)
        {
            return usage == ImportColumnUsage.CantPositiveOnTheRight || usage == ImportColumnUsage.CantPositiveOnTheLeft;
        }
    }
}
