/*
 * The choices of the ClearRoute export settings, shown by their descriptions. The file extension
 * list is stored as the chosen text; index 1 is the single-track format "SCP", which the export
 * writes without the cant and radius lines. The tolerance is stored as its index.
 */
using System.ComponentModel;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;

public enum ClearRouteFileExtension
{
    [Description("CRP")]
    Crp,

    [Description("SCP")]
    Scp,
}

public enum ClearRouteTolerance
{
    [Description("Standard")]
    Standard,

    [Description("Reduced")]
    Reduced,
}
