/*
 * An observable file loader exposing reference points as a mutable dictionary from string key to
 * 3D point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IReferencePointDictionary : IObservableFileLoader
{
    Dictionary<string, Point3D> ReferencePoints { get; }
}
