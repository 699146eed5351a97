/*
 * Holds an analysis's registered points in an observable collection, and WriteRegisteredPoints
 * stores the current collection.
 */
using System.Collections.ObjectModel;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IRegisteredPointList
{
    string Analysis3DHeader { get; }
    IAnalysis3D Parent { get; }

    ObservableCollection<RegisteredPoint> RegisteredPoints { get; }
    void WriteRegisteredPoints();
}
