/*
 * Holds one detected coil: its name, its 3D position, and its projection onto a track. Assigning
 * Measurement rebuilds ExportMeasurement, which the CSV export reads. UpdateTrack projects the
 * position onto a track and either replaces Measurement or sets NotActiveTrack when the projection
 * fails. SetOffset projects the position again and stores a lateral and height offset from a
 * chosen rail or the track centre. Equality uses the projected station, so a Measurement must be
 * set before containers are compared.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;

/// <summary>
/// Raises property change notifications so that a bound grid row refreshes when its measurement or
/// track state changes.
/// </summary>
public sealed class GroundCoilDetectionResultContainer : ViewModelBase, IEquatable<GroundCoilDetectionResultContainer>
{
    private bool _notActiveTrack;
    private MeasurementViewModel _measurement;
    /// <summary>
    /// Stays at its default value until SetOffset succeeds.
    /// </summary>
    private CoordinateOffset _offset;

    public string Name { get; private set; }

    /// <summary>
    /// Result coordinate.
    /// </summary>
    public Point3D Result { get; }

    /// <summary>
    /// Offsets derived from the result position by SetOffset.
    /// </summary>
    public CoordinateOffset Offset => _offset;
    
    /// <summary>
    /// Lateral offset derived from the result position.
    /// </summary>
    public double LateralOffset => _offset.Lateral;

    /// <summary>
    /// Height offset derived from the result position.
    /// </summary>
    public double HeightOffset => _offset.Height;

    /// <summary>
    /// Measurement view model.
    /// </summary>
    public MeasurementViewModel Measurement
    {
        get => _measurement;
        set
        {
            // Only a new instance counts as a change, so assigning the same object again rebuilds
            // nothing and raises no notification.
            if (ReferenceEquals(_measurement, value))
            {
                return;
            }

            _measurement = value;
            OnPropertyChanged(nameof(Measurement));
            // Offset is announced as changed even though _offset itself is only written by
            // SetOffset.
            OnPropertyChanged(nameof(Offset));

            // A null measurement clears ExportMeasurement, so no stale export data remains.
            if (value is null)
            {
                ExportMeasurement = null;
            }
            else
            {
                // The reference point depends on the measurement mode, so the exported values
                // follow the same mode as the view model.
                var refPoint = ExtendedMeasurementViewModel.GetReferencePoint(value.MeasurementMode);
                ExportMeasurement = new RegisteredMeasurement(value.TrackName, refPoint , value.TrackProjectionResult, true);
            }
        }
    }

    public RegisteredMeasurement ExportMeasurement { get; private set; }
    
    public bool NotActiveTrack
    {
        get => _notActiveTrack;
        set
        {
            if (_notActiveTrack == value)
                return;
            _notActiveTrack = value;
            OnPropertyChanged(nameof(NotActiveTrack));
        }
    }

    /// <summary>
    /// Assigning through the Measurement setter also builds ExportMeasurement from the start.
    /// </summary>
    public GroundCoilDetectionResultContainer(string id, Point3D coordinate, MeasurementViewModel measurement)
    {
        Name = id;
        Result = coordinate;
        Measurement = measurement;
        NotActiveTrack = false;
    }

    public void UpdateTrack(BSplineTrack track, string trackName)
    {
        if (track == null)
        {
            throw new ArgumentNullException(nameof(track));
        }

        // When the projection fails, the previous Measurement is kept and only the flag marks the
        // item as not on this track.
        if (!track.TryProject(true, Result, true, out var inMeasurement))
        {
            NotActiveTrack  = true; 
            return;
        }

        // A new view model always differs by reference, so the setter rebuilds ExportMeasurement
        // and raises its notifications.
        Measurement = new MeasurementViewModel(trackName, inMeasurement, true, track, Measurement.MeasurementMode);
        NotActiveTrack  = false;
    }

    public bool Equals(GroundCoilDetectionResultContainer other)
    {
        if (other is null) return false;
        // Stations within 0.01 count as equal; for example 100.004 and 100.009 differ by 0.005 and
        // match, while 100.00 and 100.02 do not.
        return Math.Abs(Measurement.InternalStation - other.Measurement.InternalStation) < 0.01;
    }

    public override bool Equals(object obj) => Equals(obj as GroundCoilDetectionResultContainer);
    // Equality uses a tolerance on the station, so all instances share one hash code.
    public override int GetHashCode() => 0;

    /// <summary>
    /// The projection onto the given track is separate from the one held in Measurement, but the
    /// mode comes from the current Measurement.
    /// </summary>
    public bool SetOffset(BSplineTrack track, MeasurementReference measureFrom)
    {
        // On failure it returns false and leaves the earlier offset in place.
        if (!track.TryProject(true, Result, true, out var inMeasurement))
        {
            return false;
        }

        bool noseMidpoint;
        switch (Measurement.MeasurementMode)
        {
            case MeasurementMode.Centered:
            case MeasurementMode.DistanceToGround:
                noseMidpoint = false;
                break;
            
            case MeasurementMode.NoseMidpoint:
            case MeasurementMode.TrackToGround:
                noseMidpoint = true;
                break;
            
            default:
                // This throws only after a successful projection, and _offset stays unchanged.
                throw new ArgumentOutOfRangeException("mode", Measurement.MeasurementMode, null);
        }

        // LeftRail, and any other value, falls to the default branch and measures from the left
        // rail's inner edge.
        switch (measureFrom)
        {
            case MeasurementReference.RightRail:
                _offset = inMeasurement.MeasureOffset(inMeasurement.RightRailAtInnerEdge, true, noseMidpoint);
                break;

            case MeasurementReference.CenterOfTrack:
                _offset = inMeasurement.MeasureOffset(inMeasurement.TrackCenter, true, noseMidpoint);
                break;
            default:
                _offset = inMeasurement.MeasureOffset(inMeasurement.LeftRailAtInnerEdge, true, noseMidpoint);
                break;
        }

        OnPropertyChanged(nameof(Offset));
        OnPropertyChanged(nameof(LateralOffset));
        OnPropertyChanged(nameof(HeightOffset));
        return true;
    }
}
