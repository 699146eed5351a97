/*
 * Defines a row in the track-details plot: it belongs to a category, carries an OxyPlot series, is
 * refreshed from a track, and is shown at a y position or hidden.
 */
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

internal interface ITrackDetailsDisplayRow
{
    TrackDetailsCategory Category { get; }

    string Header { get;}

    OxyPlot.Series.Series Series { get; }

    int Y { get; }

    bool IsVisible { get; }
    void UpdateTrack(BSplineTrack track);

    void Show(int y);
    void Hide();

    void OnCultureChanged();
}
