/*
 * Fixed holder, set once in the constructor, for a cloud's name, Guid and point count together
 * with its owning analysis and that analysis's header, for use in export.
 */
using System;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;

public class CloudExportContainer : ICloud
{
    public CloudExportContainer(string analysis3DHeader, IAnalysis3D parent, string name, Guid cloudId, long pointCount)
    {
        Analysis3DHeader = analysis3DHeader;
        Parent = parent;
        Name = name;
        CloudId = cloudId;
        PointCount = pointCount;
    }

    public string Analysis3DHeader { get; }
    public IAnalysis3D Parent { get; }
    public string Name { get; }
    public Guid CloudId { get; }
    public long PointCount { get; }
}
