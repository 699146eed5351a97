/*
 * Wraps one reference track's RecTrackData and derives from its first and last rows the plan-view
 * segment, direction and azimuth used to compare tracks. Concrete subclasses supply the file path
 * and data through the protected constructor. GetFinalData returns the track's rows with point
 * numbers matched to the spelling used by trolley synchronization items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

public abstract class CalibrationTrackViewModel : ValidatableViewModelBase<CalibrationTrackViewModel>
{
	public string FullPath { get; }

	public virtual RecTrackData Data { get; }

	public string Filename { get; }

	public string TrackName { get; }

	public double Length { get; }

	public Point3D StartPoint { get; }

	public Point3D EndPoint { get; }

	public Vector3D Direction { get; }

	/// <summary>
	/// Drops elevation, so the distance between tracks is measured in plan only.
	/// </summary>
	public LineSegment2D LineSegment => new LineSegment2D(new Point2D(StartPoint.X, StartPoint.Y), new Point2D(EndPoint.X, EndPoint.Y));

	public double AzimuthRad => Direction.HorizontalAngle();

	public double AzimuthDeg => Angle.FromRad(AzimuthRad).Deg;

	/// <summary>
	/// Throws for null data or fewer than two rows, because start and end are taken from the first
	/// and last rows.
	/// </summary>
	protected CalibrationTrackViewModel(string fullPath, RecTrackData data)
	{
		Data = data ?? throw new ArgumentNullException("data");
		int count = data.Data.Count;
		if (count < 2)
		{
			throw new ArgumentException("less than 2 data points");
		}
		FullPath = fullPath;
		Filename = Path.GetFileName(fullPath);
		TrackName = data.Name;
		Length = data.EstimateLength();
		StartPoint = data.Data[0].TrackCenter;
		EndPoint = data.Data[count - 1].TrackCenter;
		// Direction points from the first row's track centre to the last; its length is the
		// straight-line distance, not Length.
		Direction = new Vector3D(StartPoint, EndPoint);
	}

	/// <summary>
	/// Returns the smallest of the four distances from each segment's endpoints to the other
	/// segment, or NaN when other is null.
	/// </summary>
	public double Distance(CalibrationTrackViewModel other)
	{
		if (other == null)
		{
			return double.NaN;
		}
		LineSegment2D segment = LineSegment;
		LineSegment2D otherSegment = other.LineSegment;
		double startToOther = otherSegment.Distance(segment.StartPoint);
		double endToOther = otherSegment.Distance(segment.EndPoint);
		double otherStartToThis = segment.Distance(otherSegment.StartPoint);
		double otherEndToThis = segment.Distance(otherSegment.EndPoint);
		return Math.Min(startToOther, Math.Min(endToOther, Math.Min(otherStartToThis, otherEndToThis)));
	}

	public RecTrackData GetFinalData(IEnumerable<ITrolleySynchronizationItem> syncItems)
	{
		if (syncItems == null)
		{
			throw new ArgumentNullException("syncItems");
		}
		// Gathers point numbers from synchronization points and chainage point numbers; other item
		// types are ignored.
		List<string> pointNumbers = new List<string>();
		foreach (ITrolleySynchronizationItem syncItem in syncItems)
		{
			TrolleySynchronizationPoint trolleySynchronizationPoint = syncItem as TrolleySynchronizationPoint;
			if (trolleySynchronizationPoint != null)
			{
				pointNumbers.Add(trolleySynchronizationPoint.PointNumber);
				continue;
			}
			if (syncItem is TrolleyChainagePointNumber trolleyChainagePointNumber)
			{
				pointNumbers.Add(trolleyChainagePointNumber.PointNumber);
			}
		}
		RecTrackData data = Data;
		RecTrackData recTrackData = new RecTrackData(data.ReferenceGauge, data.CantBase, data.Name);
		foreach (RecTrackDataRow datum in data.Data)
		{
			// Matching ignores case; when several entries differ only in case, the first one wins.
			string syncPointNumber = pointNumbers.FirstOrDefault((string f) => string.Equals(f, datum.PointNumber, StringComparison.OrdinalIgnoreCase));
			if (syncPointNumber == null)
			{
				recTrackData.Add(datum);
			}
			else if (string.Equals(syncPointNumber, datum.PointNumber, StringComparison.Ordinal))
			{
				recTrackData.Add(datum);
			}
			else
			{
				// A case-only difference rebuilds the row with the synchronization spelling, e.g.
				// row 'p12' and item 'P12' give a row 'P12' with all other values carried over.
				RecTrackDataRow row = new RecTrackDataRow(syncPointNumber, datum.Code, datum.TrackCenterEasting, datum.TrackCenterNorthing, datum.TrackCenterElevation, datum.Gauge, datum.InclinationCcw, datum.Chainage, datum.HeightReferenceRail, datum.PositionReferenceRail);
				recTrackData.Add(row);
			}
		}
		return recTrackData;
	}

	/// <summary>
	/// Invariant culture keeps the decimal point, e.g. 'T1' 12.345m length from 'a.gtd'.
	/// </summary>
	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "'{0}' {1:F3}m length from '{2}'", TrackName, Length, Filename);
	}
}
