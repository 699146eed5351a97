/*
 * Outcomes of a ground coil fit: None means success, every other value names why it failed.
 */
namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
    public enum GroundCoilDetectorIssue
    {
        None,
        NoRailGeometry,
        NoGroundCoilGeometry,
        InsufficientScanPoints,
        ConfidenceTooLow,
        NotConverged,
        Uncompatible,
        UnknownError
    }
}
