/*
 * Supplies a point tooltip's text from the point's ID, type, code and chainage; the type decides
 * whether the view shows the code or the pause offset.
 */
using System.Globalization;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

public class PointMarkerToolTipViewModel(string id, MeasurementPointType type, string code, Station chainage)
    : ViewModelBase
{
    private readonly MeasurementPointType _type = type;

    public string Description => Localizer.Get(_type);

    /// <summary>
    /// For a pause marker the code is read as an invariant-culture number, so "1.5" gives 1.5. Any
    /// other type, or a code that doesn't parse, gives 0.
    /// </summary>
    public double Offset { get; } =
        type is MeasurementPointType.PauseMarker && double.TryParse(code, NumberStyles.Any, CultureInfo.InvariantCulture, out var offsetFromPause) ? offsetFromPause : default;

    public string Code { get; } = code;

    public string Id { get; } = id;

    public Station Chainage { get; } = chainage;

    public bool IsPause => _type == MeasurementPointType.PauseMarker;

    public bool IsMarker => _type == MeasurementPointType.Marker;
}
