/*
 * Wraps one finished calibration measurement together with its own copies of the known reference
 * points, so picks in one measurement never touch another. The points are ordered by how far they
 * lie from the measurement's track. Any property change on a point is forwarded as a change of the
 * match count, so bound views recount picked points without polling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

/// <summary>
///     Represents a finished measurement in the calibration widget
/// </summary>
public class ScanCalibrationMeasurementViewModel : ViewModelBase
{
    public ScanCalibrationMeasurementViewModel(CalibrationMeasurementViewModel? measurement, int deviceId,
        IEnumerable<ReferencePoint> referencePoints)
    {
        // Design-mode path: the points keep their input order, Measurement stays null, Deviceid
        // stays 0 and no change events are wired.
        if(DesignerProperties.GetIsInDesignMode(new DependencyObject()))
        {
            ReferencePoints = referencePoints.Select(s => new ScanCalibrationReferencePoint(s)).ToArray();
            Name = "DesignerName";
            return;
        }

        Measurement = measurement ?? throw new ArgumentNullException(nameof(measurement));
        Name = measurement.MeasurementName;
        Deviceid = deviceId;

        // Ascending distance puts the points nearest the track first; with a null track every
        // distance is 0, and since OrderBy is stable the input order is kept.
        ReferencePoints = referencePoints.Select(s => new ScanCalibrationReferencePoint(s)).OrderBy(o =>
            o.DistanceFromTrack(measurement.Track)).ToArray();

        foreach(var c in ReferencePoints)
            c.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ReferencePointMatches));
    }

    public string Name { get; }

    public int Deviceid { get; }

    public CalibrationMeasurementViewModel Measurement { get; }

    public ScanCalibrationReferencePoint[] ReferencePoints { get; }

    /// <summary>
    /// Counts only points whose measured location is defined, so clearing a pick lowers it.
    /// </summary>
    public int ReferencePointMatches => ReferencePoints.Count(c => c.HasMeasuredLocation);

    public override string ToString() => Name;
}
