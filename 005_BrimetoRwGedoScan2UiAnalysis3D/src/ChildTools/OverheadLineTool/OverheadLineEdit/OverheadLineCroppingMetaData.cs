/*
 * Immutable record of a pending crop: the spline parameter of the picked point, the cut direction
 * and the header of the target line.
 */
using Brimeto.Rw.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineEdit;

public struct OverheadLineCroppingMetaData(double parameter, Direction direction, string lineHeader)
{
    public double Parameter { get; } = parameter;

    public Direction Direction { get; } = direction;

    public string LineHeader { get; } = lineHeader;
}
