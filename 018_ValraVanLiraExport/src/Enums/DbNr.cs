/*
 * Numbers cities from 1 to 15, with None as 0, so an unset value of this enum reads as None.
 */
namespace ValraVan.LiraExport.Enums
{
    public enum DbNr
    {
        None = 0,
        Berlin = 1,
        Dresden = 2,
        Erfurt = 3,
        Essen = 4,
        Frankfurt = 5,
        Leipzig = 6,
        Hamburg = 7,
        Hannover = 8,
        Karlsruhe = 9,
        Köln = 10,
        München = 11,
        Nürnberg = 12,
        Saarbrücken = 13,
        Schwerin = 14,
        Stuttgart = 15,

        /// <summary>
        /// The name the clearance (Lichtraum) parameters start with: no division chosen yet.
        /// </summary>
        Lichtraum = None,
    }
}
