/*
 * Common identity of point-cloud nodes: owning analysis and its header, name, GUID and point
 * count.
 */
using System;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface ICloud
{
    string Analysis3DHeader { get; }

    IAnalysis3D Parent { get; }

    string Name { get; }

    Guid CloudId { get; }

    long PointCount { get; }
}
