/*
 * Defines a profile-creation mode that draws in OpenGL and reports property changes and validation
 * errors. It works on an optional track and analysis, states how many profiles it expects, and
 * yields the station intervals for the profiles to create.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;

public interface IProfileCreator : IOpenGlObject, INotifyPropertyChanged, INotifyDataErrorInfo
{
    ProfileCreationMode Mode { get; }
    BSplineTrack? Track { get; set; }
    IAnalysis3D? ActiveAnalysis { get; set; }
    int ExpectedNumberOfProfiles { get; }
    bool LimitScanPointsChanged { set; }

    IEnumerable<StationInterval> GetStationIntervals();

    void OnVisibleChanged(bool visible);
}
