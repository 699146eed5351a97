/*
 * Scales the track's chainage by user-given stations at clicked positions (scale points). The list
 * is seeded from the scale points the track already carries and kept ordered by parametric
 * location; a click proposes the clicked station as the custom station of the next point. The new
 * track gets a chainage line scaled through the listed points.
 */
using System.Collections.ObjectModel;

using FluentValidation;

using Microsoft.Extensions.Logging;

using SharpGL;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

internal sealed class ManualScalePointsMode : ChainageLineToolModeBase<ManualScalePointsMode>
{
    /// <summary>
    /// NaN means no station is proposed yet; clearing the track resets it to NaN.
    /// </summary>
    private double _customStation = double.NaN;
    private ManualScalePointViewModel[] _selectedScalePoints;
    /// <summary>
    /// Both commands are created on first access, receive this mode and are then reused.
    /// </summary>
    private System.Windows.Input.ICommand _addCustomScalePointCommand;
    private System.Windows.Input.ICommand _deleteCustomScalePointsCommand;

    public ManualScalePointsMode(ILogger logger)
        : base(logger)
    {
        ScalePoints = [];
    }

    public override ChainageLineToolMode Mode => ChainageLineToolMode.ManualScalePoints;

    public ObservableCollection<ManualScalePointViewModel> ScalePoints { get; }

    public ManualScalePointViewModel[] SelectedScalePoints
    {
        get => _selectedScalePoints;
        set
        {
            _selectedScalePoints = value;
            OnPropertyChanged();
        }
    }

    public double CustomStation
    {
        get => _customStation;
        set
        {
            _customStation = value;
            OnPropertyChanged();
        }
    }

    public System.Windows.Input.ICommand AddCustomScalePointCommand => _addCustomScalePointCommand ??= new AddCustomScalePointCommand(this);

    public System.Windows.Input.ICommand DeleteCustomScalePointsCommand => _deleteCustomScalePointsCommand ??= new DeleteCustomScalePointsCommand(this);

    /// <summary>
    /// A track change discards the list and the proposed station, then rebuilds one entry per scale
    /// point in the track's ChainageScalePointsMetadata, in stored order. A null track, or one
    /// without that metadata, leaves the list empty.
    /// </summary>
    protected override void OnTrackChanged(BSplineTrack track)
    {
        ScalePoints.Clear();
        CustomStation = double.NaN;
        if (track != null && track.Metadata.TryGetGenericMetadata<ChainageScalePointsMetadata>(out var meta))
        {
            foreach (var scalePoint in meta.ScalePoints)
            {
                ScalePoints.Add(ManualScalePointViewModel.FromScalePoint(track, scalePoint));
            }
        }
    }

    public override void OnScanPointClick(MeasurementViewModel measurement)
    {
        // The base class handles the click first; a null measurement leaves the proposed station
        // as it was.
        base.OnScanPointClick(measurement);
        if (measurement != null)
        {
            CustomStation = measurement.GlobalStation.Value;
        }
    }

    /// <summary>
    /// Changes can be saved once there are two points whose stations run strictly one way.
    /// </summary>
    internal void UpdateAfterCollectionChanged()
    {
        // Raised by hand because the collection instance stays the same when its items change.
        OnPropertyChanged(nameof(ScalePoints));
        // Example: stations 100, 250, 400 allow saving; 100, 100 or 100, 300, 200 do not, and
        // neither does a single point.
        HasUnsavedChanges = ScalePoints.Count >= 2 && IsStrictlyMonotonic(ScalePoints);
    }

    public override BSplineTrack CreateNewTrackWithUpdatedChainage()
    {
        // Throws when no track is set.
        var track = Track ?? throw new InvalidOperationException();
        // The scaled copy is built from the points in list order.
        var chainageLine = track.ChainageLine.CopyScaled(ScalePoints.Select(p => p.ScalePoint));
        // The local track and metadata are passed on as they are; only the chainage line is new.
        return new BSplineTrack(track.LocalTrack, chainageLine, track.Metadata);
    }

    public override void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // The base drawing comes first, then each point's marker.
        base.Draw(gl, cameraOffset);
        foreach (var point in ScalePoints)
        {
            point.Draw(gl, cameraOffset);
        }
    }

    /// <summary>
    /// The direction comes from the first and last stations; then every neighbouring pair must step
    /// that way, with no equal stations. Example 400, 250, 100: 400 is not below 100, so the run is
    /// descending, and both steps fall, so it passes. Equal end stations always fail. The list
    /// needs at least one point; the caller only calls this with two or more.
    /// </summary>
    private static bool IsStrictlyMonotonic(IList<ManualScalePointViewModel> points)
    {
        var ascending = points[0].Station < points[points.Count - 1].Station;
        for (var i = 1; i < points.Count; i++)
        {
            var a = points[i - 1].Station;
            var b = points[i].Station;
            if (ascending ? a >= b : a <= b)
            {
                return false;
            }
        }
        return true;
    }

    protected override IValidator<ManualScalePointsMode> Validator()
    {
        var validator = new InlineValidator<ManualScalePointsMode>();
        // A NaN or infinite custom station is rejected only while HasValidMeasurement holds;
        // otherwise the rule is skipped.
        validator.RuleFor(vm => vm.CustomStation).Must(s => !double.IsNaN(s) && !double.IsInfinity(s)).When(vm => vm.HasValidMeasurement);
        return validator;
    }
}
