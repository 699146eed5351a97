/*
 * Collects reference tracks from job files (*.job), track-data files (*.gtd) or a CSV dialog into
 * one shared Tracks collection, next to a list of measurements built from raw scan data that can
 * each be assigned one of those tracks. Load must run first, because it rebuilds the measurements,
 * hands each the same Tracks collection and subscribes to their changes. Every change of a
 * measurement's AssignedTrack re-runs the cross-track check. The result of that check goes to
 * AssignedTracksError and, together with each measurement's own errors, to HasErrors. Reference
 * points from job files and the CSV dialog pile up in ReferencePoints.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

public class CalibrationTracksImportViewModel : ViewModelBase
{
	private readonly Window _owner;

	private static readonly ILog Logger = LogManager.GetLogger("CalibrationTracksImportViewModel");

	/// <summary>
	/// Null when the assigned tracks agree or fewer than two are assigned; otherwise the localized
	/// message from ValidateAssignedTracks.
	/// </summary>
	private string _assignedTracksError;

	private CommandBase _loadJobFileCommand;

	private CommandBase _loadGtdFileCommand;

	private CommandBase _loadExternalFileCommand;

	public ObservableCollection<CalibrationTrackViewModel> Tracks { get; }

	public bool AreTracksAvailable => Tracks.Count > 0;

	public ICollectionView TracksView { get; }

	public ObservableCollection<ImportCalibrationMeasurementViewModel> Measurements { get; }

	/// <summary>
	/// True when any measurement reports errors or the cross-track check failed.
	/// </summary>
	public bool HasErrors
	{
		get
		{
			if (!Measurements.Any((ImportCalibrationMeasurementViewModel a) => a.HasErrors))
			{
				return AssignedTracksError != null;
			}
			return true;
		}
	}

	public string AssignedTracksError
	{
		get
		{
			return _assignedTracksError;
		}
		set
		{
			if (_assignedTracksError != value)
			{
				_assignedTracksError = value;
				OnPropertyChanged("AssignedTracksError");
				// HasErrors depends on this value, so its bindings must refresh as well.
				OnPropertyChanged("HasErrors");
			}
		}
	}

	public List<CalibrationRefPointViewModel> ReferencePoints { get; }

	/// <summary>
	/// Each command is created on first access and reused afterwards.
	/// </summary>
	public CommandBase LoadJobFileCommand => _loadJobFileCommand ?? (_loadJobFileCommand = new DelegateCommand(LoadJobFileExecute, "LoadJobFileCommand"));

	public CommandBase LoadGtdFileCommand => _loadGtdFileCommand ?? (_loadGtdFileCommand = new DelegateCommand(LoadGtdFileExecute, "LoadGtdFileCommand"));

	public CommandBase LoadExternalFileCommand => _loadExternalFileCommand ?? (_loadExternalFileCommand = new DelegateCommand(LoadExternalFileExecute, "LoadExternalFileCommand"));

	/// <summary>
	/// Leaves every collection null, so it is only fit for the XAML designer.
	/// </summary>
	[Obsolete("Designer only")]
	public CalibrationTracksImportViewModel()
	{
	}

	public CalibrationTracksImportViewModel(Window owner)
	{
		_owner = owner;
		Tracks = new ObservableCollection<CalibrationTrackViewModel>();
		Measurements = new ObservableCollection<ImportCalibrationMeasurementViewModel>();
		ReferencePoints = new List<CalibrationRefPointViewModel>();
		// The view sorts with CalibrationTrackComparer while Tracks keeps its insertion order.
		TracksView = new ListCollectionView(Tracks)
		{
			CustomSort = new CalibrationTrackComparer()
		};
	}

	public void Load(IEnumerable<RawDataImportEntryViewModel> rawData)
	{
		if (rawData == null)
		{
			throw new ArgumentNullException("rawData");
		}
		Tracks.Clear();
		ReferencePoints.Clear();
		// Removes from the end and unsubscribes each old measurement, so discarded measurements
		// can no longer raise HasErrors or trigger revalidation here.
		while (Measurements.Count > 0)
		{
			int index = Measurements.Count - 1;
			Measurements[index].PropertyChanged -= MeasurementOnPropertyChanged;
			Measurements.RemoveAt(index);
		}
		foreach (RawDataImportEntryViewModel entry in rawData)
		{
			// Every measurement gets the same Tracks collection, so tracks loaded later are
			// offered to all of them.
			ImportCalibrationMeasurementViewModel importCalibrationMeasurementViewModel = new ImportCalibrationMeasurementViewModel(entry, Tracks);
			importCalibrationMeasurementViewModel.PropertyChanged += MeasurementOnPropertyChanged;
			Measurements.Add(importCalibrationMeasurementViewModel);
		}
		AssignedTracksError = ValidateAssignedTracks();
		OnPropertyChanged("AreTracksAvailable");
		OnPropertyChanged("HasErrors");
	}

	private void LoadJobFileExecute(object parameter)
	{
		string initialDirectory = GedoScan2Project.Current.BaseDirectory;
		string fn;
		if (!Dialogs.OpenFile("GEDO Rec Job Files|*.job", out fn, initialDirectory, _owner))
		{
			return;
		}
		// The finally block resets the wait cursor, including after the early return for a file
		// that fails to load.
		Mouse.OverrideCursor = Cursors.Wait;
		try
		{
			GedoRecJobFile jobFile;
			try
			{
				Logger.Info("Loading '" + fn + "'...");
				jobFile = GedoRecJobFileReader.Load(fn);
			}
			catch (Exception exception)
			{
				Logger.Error("Failed to open '" + fn + "'", exception);
				// An unreadable file is only logged; no tracks or reference points are added.
				return;
			}
			foreach (GedoRecLine line in jobFile.Lines)
			{
				Logger.DebugFormat(" Add line '{0}'", line.LineName);
				try
				{
					// A line that cannot become a track, for example one with fewer than two data
					// points, is logged and skipped while the other lines still load.
					Tracks.Add(new CalibrationJobTrackViewModel(fn, line));
				}
				catch (Exception exception)
				{
					Logger.Error($"Failed to create line '{line.LineName}' from '{fn}'", exception);
				}
			}
			Logger.Debug(" INotifyPropertyChanged AreTracksAvailable");
			OnPropertyChanged("AreTracksAvailable");
			// Reference points are appended, so loading several files accumulates them.
			foreach (TotalStationPoint point in jobFile.ReferencePoints.Values)
			{
				ReferencePoints.Add(new CalibrationRefPointViewModel(point));
			}
		}
		finally
		{
			Logger.Debug(" Done");
			Mouse.OverrideCursor = null;
		}
	}

	private void LoadGtdFileExecute(object parameter)
	{
		string initialDirectory = GedoScan2Project.Current.BaseDirectory;
		string fn;
		if (!Dialogs.OpenFile("GEDO Rec Track Data|*.gtd", out fn, initialDirectory, _owner))
		{
			return;
		}
		try
		{
			RecTrackData recTrackData = RecTrackData.Load(fn);
			Tracks.Add(new CalibrationGtdTrackViewModel(fn, recTrackData));
		}
		catch (Exception exception)
		{
			Logger.Error("Failed to open '" + fn + "'", exception);
		}
		// Raised even when loading failed, in which case the value is unchanged.
		OnPropertyChanged("AreTracksAvailable");
	}

	private void LoadExternalFileExecute(object parameter)
	{
		if (!ExternalTrackLoaderViewModel.TryCreate(Measurements, out var viewModel))
		{
			return;
		}
		// The command parameter must be the owner Window; the dialog asks for the CSV file as soon
		// as it is built.
		ExternalTrackLoaderDialog externalTrackLoaderDialog = new ExternalTrackLoaderDialog((Window)parameter, viewModel);
		// A null result, as from closing the window, counts as cancel.
		if (!externalTrackLoaderDialog.ShowDialog().GetValueOrDefault())
		{
			return;
		}
		foreach (ImportCalibrationMeasurementViewModel measurement in Measurements)
		{
			// Only measurements for which a line can be prepared from the CSV settings get a
			// track.
			if (CalibrationExternalTrackViewModel.TryPrepareLine(measurement, viewModel, out var line))
			{
				Tracks.Add(new CalibrationExternalTrackViewModel(viewModel.CsvFileName, line));
			}
		}
		OnPropertyChanged("AreTracksAvailable");
		foreach (Brimeto.Rw.IO.CsvFiles.ReferencePoints.ReferencePoint sphereCoordinate in viewModel.SphereCoordinates)
		{
			ReferencePoints.Add(new CalibrationRefPointViewModel(sphereCoordinate));
		}
	}

	/// <summary>
	/// Relays a measurement's error state and re-runs the cross-track check on every assignment
	/// change.
	/// </summary>
	private void MeasurementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "HasErrors")
		{
			OnPropertyChanged("HasErrors");
		}
		if (e.PropertyName == "AssignedTrack")
		{
			AssignedTracksError = ValidateAssignedTracks();
		}
	}

	/// <summary>
	/// Returns null when the assigned tracks are consistent, otherwise the message of the first
	/// failing rule. The rules are checked in order: a single gauge, parallel or antiparallel
	/// directions, nearness to the first track, then equal up and down counts.
	/// </summary>
	private string ValidateAssignedTracks()
	{
		CalibrationTrackViewModel[] assignedTracks = (from w in Measurements.Select((ImportCalibrationMeasurementViewModel s) => s.AssignedTrack)
			where w != null
			select w).ToArray();
		int trackCount = assignedTracks.Length;
		// With no assigned track or only one there is nothing to compare.
		if (trackCount < 2)
		{
			return null;
		}
		// Gauges are compared in whole millimetres. An adapter value of 0.435 gives 1435 and a
		// reference gauge of 1.435 gives 1435, so both collapse to one entry. Measurements without
		// an assigned track still contribute their adapter gauge.
		List<int> gauges = Measurements.Select((ImportCalibrationMeasurementViewModel s) => (int)Math.Round(s.ScanGeometry.TrolleyGaugeAdapterDq * 1000.0 + 1000.0)).Concat(assignedTracks.Select((CalibrationTrackViewModel s) => (int)Math.Round(s.Data.ReferenceGauge * 1000.0))).Distinct().ToList();
		if (gauges.Count > 1)
		{
			string gaugeText = string.Join(", ", gauges.Select((int s) => $"{s}mm"));
			return Localizer.Get("ImportScanCalibrationDialog/ErrorGaugeConfigurationMismatch", gaugeText);
		}
		// All tracks are compared against the first one, which itself counts as one same-direction
		// track; that is why sameDirectionCount starts at 1.
		CalibrationTrackViewModel firstTrack = assignedTracks[0];
		int sameDirectionCount = 1;
		int oppositeDirectionCount = 0;
		for (int i = 1; i < trackCount; i++)
		{
			CalibrationTrackViewModel track = assignedTracks[i];
			double directionDot = Brimeto.Rw.Core.VectorMath.Vector3D.DotProductNormalized(firstTrack.Direction, track.Direction);
			// A normalized dot product of at least 0.99 (within about 8 degrees) counts as same
			// direction, and at most -0.99 counts as opposite; anything in between is an error.
			if (directionDot >= 0.99)
			{
				sameDirectionCount++;
			}
			else
			{
				if (!(directionDot <= -0.99))
				{
					return Localizer.Get("ImportScanCalibrationDialog/ErrorTrackDirectionMissmatch");
				}
				oppositeDirectionCount++;
			}
			// The nearest endpoint-to-segment gap in plan view must not exceed 0.1.
			if (firstTrack.Distance(assignedTracks[i]) > 0.1)
			{
				return Localizer.Get("ImportScanCalibrationDialog/ErrorTracksTooFarApart");
			}
		}
		// The counts must balance: two same-direction plus two opposite tracks pass, while any odd
		// number of assigned tracks always fails here.
		if (sameDirectionCount != oppositeDirectionCount)
		{
			return Localizer.Get("ImportScanCalibrationDialog/ErrorDifferentNumberOfUpDownTracks", sameDirectionCount, oppositeDirectionCount);
		}
		return null;
	}
}
