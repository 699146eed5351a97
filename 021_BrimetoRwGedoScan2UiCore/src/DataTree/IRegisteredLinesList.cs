/*
 * Ties a registered-lines list node to its owning 3D analysis.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IRegisteredLinesList
{
    public IAnalysis3D Parent { get; }
    public string Analysis3DHeader { get; }
}
