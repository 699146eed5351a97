/*
 * Carries the export groups after a folder change. A null array is replaced by an empty one, so
 * subscribers can always iterate.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

public sealed class ExportGroupsCollectionChangedEventArgs
{
    public ExportGroupsCollectionChangedEventArgs(IExport2DGroup[] exportGroups)
    {
        ExportGroups = exportGroups ?? Array.Empty<IExport2DGroup>();
    }

    public IExport2DGroup[] ExportGroups { get; }
}
