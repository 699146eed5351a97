/*
 * An observable file loader naming a track and holding its B-spline, which may be null.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface ITrack : IObservableFileLoader
{
    string Name { get; }
    BSplineTrack? Track { get; }
}
