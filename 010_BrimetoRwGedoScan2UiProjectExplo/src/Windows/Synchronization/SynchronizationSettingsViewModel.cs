/*
 * Lets the user pick how scans are synchronized with trolley movement and keeps a reference track
 * with sync points rebuilt to match that choice. The allowed modes and the default come from the
 * trolley's scanning mode and whether the scan geometry is perpendicular. Changing the mode or the
 * trolley data creates a new settings object. Each new settings object, or each change it reports,
 * rebuilds TrackWithSyncPoints. IsValid follows that track and drives the OK command, which saves
 * the track globally for modes that need an explicit named track.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;

public class SynchronizationSettingsViewModel : ViewModelBase
{
	private TrolleyData _trolleyData;
	private SynchronizationMode _selectedSynchronizationMode;
	private ISynchronizationSettings _settings;
	private BSplineTrackWithSyncPoints? _trackWithSyncPoints;
	private string? _unhandledExceptionMessage;
	private CommandBase? _okCommand;
	/// <summary>
	/// Set only by the preprocessed-data constructor; when present, settings are built from it
	/// instead of from the trolley data alone.
	/// </summary>
	private readonly PreprocessedData? _preprocessedData;
	private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("SynchronizationSettingsViewModel");

	/// <summary>
	/// Leaves the trolley data and settings null, so nothing that reads them may run on an instance
	/// made this way.
	/// </summary>
	[Obsolete("CTOR for designer only")]
#pragma warning disable CS8618
	public SynchronizationSettingsViewModel()
#pragma warning restore CS8618
	{
		_trolleyData = null!;
		_selectedSynchronizationMode = SynchronizationMode.FromScannerMovement;
		_settings = null!;
	}

	public SynchronizationSettingsViewModel(string? header, TrolleyData trolleyData, ScanGeometry scanGeometry)
	{
		ArgumentNullException.ThrowIfNull(scanGeometry);

		Header = header;
		_trolleyData = trolleyData ?? throw new ArgumentNullException(nameof(trolleyData));
		ScannerGeometry = new ScanGeometryViewModel(scanGeometry);

		// GetAllowedModes writes _selectedSynchronizationMode through its out parameter, and that
		// must happen before GenerateSettings reads it on the next line.
		AllowedSynchronizationModes = GetAllowedModes(trolleyData.ScanningMode, scanGeometry.IsPerpendicularScan(), out _selectedSynchronizationMode);
		Settings = GenerateSettings(_selectedSynchronizationMode);
	}

	public SynchronizationSettingsViewModel(PreprocessedData preprocessedData)
	{
		ArgumentNullException.ThrowIfNull(preprocessedData);

		Header = preprocessedData.Name;
		// Only the first trolley data entry is used; First throws InvalidOperationException if the
		// collection is empty.
		_trolleyData = preprocessedData.TrolleyData.Values.First(); 
		ScannerGeometry = new ScanGeometryViewModel(preprocessedData.Scanner);

		// Must be assigned before GenerateSettings runs below, otherwise the trolley-data overload
		// of the factory would be chosen.
		_preprocessedData = preprocessedData;

		AllowedSynchronizationModes = GetAllowedModes(TrolleyData.ScanningMode, ScannerGeometry.IsPerpendicularScan, out _selectedSynchronizationMode);
		Settings = GenerateSettings(_selectedSynchronizationMode);
	}

	internal TrolleyData TrolleyData
	{
		get => _trolleyData;
		set
		{
			_trolleyData = value;
			// Regenerates settings for the current mode so the track is rebuilt from the new
			// trolley data.
			Settings = GenerateSettings(_selectedSynchronizationMode);
		}
	}

	public string? Header { get; }

	public ScanningMode ScanningMode => TrolleyData.ScanningMode;

	public ScanGeometryViewModel ScannerGeometry { get; }

	public SynchronizationMode[] AllowedSynchronizationModes { get; }

	public SynchronizationMode SelectedSynchronizationMode
	{
		get => _selectedSynchronizationMode;
		set
		{
			if (_selectedSynchronizationMode != value)
			{
				_selectedSynchronizationMode = value;
				OnPropertyChanged(nameof(SelectedSynchronizationMode));

				// Drops the track built for the old mode before the new settings trigger a
				// rebuild.
				TrackWithSyncPoints = null;
				Settings = GenerateSettings(value);
			}
		}
	}

	/// <summary>
	/// Moves the change subscription from the old settings object to the new one, so stale settings
	/// can no longer trigger rebuilds. It then forces one rebuild at once, because a fresh settings
	/// object raises no change event of its own. Assigning the same instance again does nothing.
	/// </summary>
	public ISynchronizationSettings Settings
	{
		get => _settings;
		set
		{
			if (_settings != value)
			{
				if (_settings != null)
				{
					_settings.SettingsHaveChanged -= SettingsHaveChanged;
				}

				_settings = value;

				OnPropertyChanged(nameof(Settings));

				if (_settings != null)
				{
					_settings.SettingsHaveChanged += SettingsHaveChanged;
				}

				SettingsHaveChanged(this, EventArgs.Empty);
			}
		}
	}

	public BSplineTrackWithSyncPoints? TrackWithSyncPoints
	{
		get => _trackWithSyncPoints;
		set
		{
			if (_trackWithSyncPoints != value)
			{
				_trackWithSyncPoints = value;

				OnPropertyChanged(nameof(TrackWithSyncPoints));
			}
		}
	}

	/// <summary>
	/// False when no track exists, for example after a failed build.
	/// </summary>
	public bool IsValid => TrackWithSyncPoints is { IsValid: true };

	public string? UnhandledExceptionMessage
	{
		get => _unhandledExceptionMessage;
		set
		{
			if (_unhandledExceptionMessage != value)
			{
				_unhandledExceptionMessage = value;
				OnPropertyChanged(nameof(UnhandledExceptionMessage));
			}
		}
	}
		
	/// <summary>
	/// Expects a valid track, as the OK command guarantees. FromScannerMovement and
	/// ChainageFromTrackML save nothing. Every other mode saves only when a track exists and the
	/// settings carry a non-blank name.
	/// </summary>
	public void SaveReferenceTrack()
	{
		var track = _trackWithSyncPoints!.Track;
		var name = _settings!.TrackName;
			
		switch (_settings.Mode)
		{
			case SynchronizationMode.FromScannerMovement:
			case SynchronizationMode.ChainageFromTrackML:
				return; // no explicit track
			default:
			{
				// we have to explicitly specify a name for the track
				if (track == null || string.IsNullOrWhiteSpace(name))
					return;
				break;
			}
		}

		TrackService.SaveReferenceTrackGlobally(track, name);
	}

	/// <summary>
	/// Can execute only while IsValid is true and is re-queried whenever IsValid is raised.
	/// </summary>
	public CommandBase OkCommand => _okCommand ??= new DelegateCommand(_ => SaveReferenceTrack(), _ => IsValid).ListenOn(this, vm => vm.IsValid);

	/// <summary>
	/// For SixtyFiveDeg with a perpendicular scan, the result is [FromScannerMovement, MTP, BTO]
	/// with MTP preselected. For FourtyFiveDeg, the only mode is FromScannerMovement, and a
	/// non-perpendicular scan throws. Unknown scanning modes throw ArgumentOutOfRangeException.
	/// </summary>
	private static SynchronizationMode[] GetAllowedModes(ScanningMode scanningMode, bool isNintyDegreeMode, out SynchronizationMode defaultSelection)
	{
		List<SynchronizationMode> allowedModes = new();

		if (isNintyDegreeMode)
		{
			allowedModes.Add(SynchronizationMode.FromScannerMovement);
		}

		switch (scanningMode)
		{
			case ScanningMode.SixtyFiveDeg:
				defaultSelection = SynchronizationMode.MTP;
				allowedModes.Add(defaultSelection);
				allowedModes.Add(SynchronizationMode.BTO);
				break;
			case ScanningMode.FourtyFiveDegContaining90Degrees:
				defaultSelection = SynchronizationMode.BTO;
				allowedModes.Add(defaultSelection);
				allowedModes.Add(SynchronizationMode.MTP);
				break;
			case ScanningMode.HorizontalPlane:
			case ScanningMode.FivtyNineDeg:
				defaultSelection = SynchronizationMode.BTO;
				allowedModes.Add(defaultSelection);
				break;
			case ScanningMode.FourtyFiveDeg:
				if (!isNintyDegreeMode)
				{
					throw new InvalidOperationException("45° scan without sync points");
				}
				defaultSelection = SynchronizationMode.FromScannerMovement;
				break;
			default:
				throw new ArgumentOutOfRangeException($"unknown scanning mode: {scanningMode}");
		}

		return allowedModes.ToArray();
	}

	private ISynchronizationSettings GenerateSettings(SynchronizationMode value)
	{
		// Read from static state that PrepAndSyncDialog sets while it is open; it may be null
		// otherwise.
		var currentDialog = SynchronizationSettingsDialog.CurrentDialog;

		return _preprocessedData == null 
			? SynchronizationSettingsFactory.Create(value, TrolleyData, currentDialog) 
			: SynchronizationSettingsFactory.Create(value, _preprocessedData, currentDialog);
	}

	/// <summary>
	/// Exceptions from building the track are logged and turned into UnhandledExceptionMessage with
	/// a null track, so a bad setting never escapes to the UI. Raising IsValid last lets the OK
	/// command re-evaluate.
	/// </summary>
	private void SettingsHaveChanged(object? sender, EventArgs eventArgs)
	{
		Logger.Debug("Settings have changed, try to create track with sync points...");
			
		try
		{
			TrackWithSyncPoints = Settings?.TryCreateTrackWithSyncPoints();
			UnhandledExceptionMessage = null;
		}
		catch (Exception e)
		{
			Logger.Error("failed to create track with sync points", e);
			UnhandledExceptionMessage = e.Message;
			TrackWithSyncPoints = null;
		}

		Logger.DebugFormat("Result: {0}", TrackWithSyncPoints?.IsValid);

		OnPropertyChanged(nameof(IsValid));
	}
}
