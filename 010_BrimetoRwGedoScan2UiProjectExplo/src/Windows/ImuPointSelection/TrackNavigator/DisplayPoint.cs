/*
 * Holds one measured track point for display: its ID, code, chainage, internal station and signed
 * lateral offset, which is split into a distance and a side flag. Points order by internal
 * station, so a list of them sorts along the track.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

public struct DisplayPoint : IComparable<DisplayPoint>
{
    public string PointID { get; set; } = null;

    public string Code { get; set; } = null;

    public readonly Station Chainage { get; } = default(Station);

    public readonly double InternalStation { get; } = 0;

    public readonly MeasurementPointType Type { get; }

    public readonly double DistanceToTrackCenter { get; } = 0;

    public bool IsPointLeft { get; set; } = false;

    public bool IsPointPicked { get; set; } = false;

    public bool HideArrows { get; set; } = false;

    public DisplayPoint(MeasurementPointType type, string pointID, string code, Station chainage, double internalStation, double distance, bool isPointPicked = false, bool hideArrows = false)
    {
        Type = type;
        Code = CheckCode(code);
        Chainage = chainage;
        InternalStation = internalStation;
        // A negative distance means the point lies left of the track center; for example -0.4
        // gives DistanceToTrackCenter 0.4 and IsPointLeft true.
        DistanceToTrackCenter = Math.Abs(distance);
        IsPointLeft = (distance < 0);
        IsPointPicked = isPointPicked;
        HideArrows = hideArrows;
        // Resume and pause markers show their localized type name instead of the given ID.
        PointID = type switch
        {
            MeasurementPointType.ResumeMarker => Localizer.Get(type),
            MeasurementPointType.PauseMarker => Localizer.Get(type),
            _ => pointID,
        };
    }

    public int CompareTo(DisplayPoint other)
    {
        return this.InternalStation.CompareTo(other.InternalStation);
    }

    private string CheckCode(string code)
    {
        // A code of "NaN" in any letter case becomes an empty string, and a null code throws here.
        if (code.ToLower(CultureInfo.CurrentCulture) == "nan")
        {
            code = string.Empty;
        }

        return code;
    }
}
