/*
 * Wraps one detected platform point for the results list: an immutable 3D coordinate plus a
 * MeasurementViewModel that supplies the lateral and height offsets shown for it. UpdateTrack
 * measures the point again against another track, or flags it as off the active track when
 * projection fails. Two containers count as equal when their measurements' internal stations
 * differ by less than 0.01.
 */
using FluentValidation;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ResultsList;

public sealed class DetectionResultContainer : ViewModelBase, IEquatable<DetectionResultContainer>
{
    private bool _notActiveTrack;
    private MeasurementViewModel _measurement;

    public Point3D Result { get; }

    /// <summary>
    /// Both offsets are read through Measurement on each access; the Measurement setter raises
    /// their change notifications.
    /// </summary>
    public double LateralOffset => this.Measurement.LateralOffset;

    public double HeightOffset => this.Measurement.HeightOffset;
   
    public MeasurementViewModel Measurement
    {
        get => this._measurement;
        set
        {
            if (this._measurement == value)
                return;

            this._measurement = value;
            this.OnPropertyChanged(nameof(LateralOffset));
            this.OnPropertyChanged(nameof(HeightOffset));
            this.OnPropertyChanged(nameof(Measurement));
        }
    }

    public bool NotActiveTrack
    {
        get => this._notActiveTrack;
        set
        {
            if (this._notActiveTrack == value)
                return;
            this._notActiveTrack = value;
            this.OnPropertyChanged(nameof(NotActiveTrack));
        }
    }
    
    public DetectionResultContainer(PlatformDetectionResult result, MeasurementViewModel measurement)
    {
        // A null detection result throws ArgumentNullException; only its Coordinates are kept.
        this.Result = (result ?? throw new ArgumentNullException(nameof(result))).Coordinates;
        this.Measurement = measurement;
        this.NotActiveTrack = false;
    }

    public DetectionResultContainer(Point3D coordinate, MeasurementViewModel measurement)
    {
        this.Result = coordinate;
        this.Measurement = measurement;
        this.NotActiveTrack = false;
    }

    public void UpdateTrack(BSplineTrack track, string trackName)
    {
        if (track == null)
            throw new ArgumentNullException(nameof(track));
        // When projection fails, the previous measurement is kept and only NotActiveTrack is set.
        if (!track.TryProject(true, this.Result, true, out var external))
            this.NotActiveTrack = true;
        else
        {
            // Assigns through the property, so change notifications for Measurement, LateralOffset
            // and HeightOffset are raised here.
            this.Measurement = new MeasurementViewModel(trackName, external, true, true, track);
            this.NotActiveTrack = false;
        }
    }

    public bool Equals(DetectionResultContainer other)
    {
        if (other == null)
            return false;
        // Example: stations 100.004 and 100.012 differ by 0.008, so the two containers are equal.
        return Math.Abs(this.Measurement.InternalStation - other.Measurement.InternalStation) < 0.01;
    }

    public override bool Equals(object obj) => this.Equals(obj as DetectionResultContainer);

    public override int GetHashCode()
    {
        // Equality uses a tolerance on the station, so all instances share one hash code.
        return 0;
    }
}
