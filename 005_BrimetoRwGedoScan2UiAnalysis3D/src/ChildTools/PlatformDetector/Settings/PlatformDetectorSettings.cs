/*
 * View model for the platform detector settings panel. Most settings have no backing field: their
 * getters and setters read and write AppSettings.Default directly, so choices persist, and each
 * setter returns early when the value is unchanged. OnProjectLoadedAsync fills the platform figure
 * list from ProfileService, LoadProfileCommand extends it and OnProjectClosing empties it.
 * SetFeatureCodes rebuilds the feature code list from an analysis node's shape tracing lines.
 * Selecting a shape or toggling a mirror flag pushes the shape into DisplayFigure.
 */
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.CanvasSupport;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.VectorMath;
using MeasurementViewModel = Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.MeasurementViewModel;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;

public class PlatformDetectorSettings : ValidatableViewModelBase<PlatformDetectorSettings>
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(PlatformDetectorSettings));
    private CommandBase _loadProfileCommand;
    private PlatformGeometry _selectedPlatform;
    private string _lineName;
    private string _selectedFeartureCode;

    public PlatformDetectorSettings(ExtendedMeasurementViewModel extendedMeasurement)
    {
        this.PlatformFigures = new ObservableCollection<PlatformGeometry>();
        this.PlatformOrientations = new PlatformOrientation[3]
        {
            PlatformOrientation.Left,
            PlatformOrientation.Right,
            PlatformOrientation.Both
        };
        this.SamplingModes = new PlatformSamplingMode[3]
        {
            PlatformSamplingMode.Continuous,
            PlatformSamplingMode.Station,
            PlatformSamplingMode.Auto
        };
        this.FeatureCodes = new ObservableCollection<string>();
        // Seeds the list with the localized default code and selects it before any analysis node
        // is known.
        this.SetFeatureCodes(null);
        // A 150 by 150 preview whose mirror flags start from the persisted settings; MirrorMode
        // and MirrorModeVertical keep them in step afterwards.
        this.DisplayFigure = new Figure2DViewModel(null)
        {
            CanvasWidth = 150.0,
            CanvasHeight = 150.0,
            MirrorMode = AppSettings.Default.PlatformDetectorMirror,
            MirrorVerticalMode = AppSettings.Default.PlatformDetectorMirrorVertical
        };
        this.Display = extendedMeasurement;
        // Any property change on the measurement display is raised again as a change of Display,
        // so bindings through Display are notified.
        this.Display.PropertyChanged += (_, _) => this.OnPropertyChanged(nameof(Display));
    }

    public ExtendedMeasurementViewModel Display { get; }

    public ObservableCollection<PlatformGeometry> PlatformFigures { get; }

    public PlatformSamplingMode[] SamplingModes { get; }

    public PlatformOrientation[] PlatformOrientations { get; }

    public Figure2DViewModel DisplayFigure { get; }

    /// <summary>
    /// True for every sampling mode except the one with numeric value zero; the
    /// SelectedSamplingMode setter raises its change.
    /// </summary>
    public bool UseAutoSampling => this.SelectedSamplingMode != 0;

    public PlatformGeometry SelectedPlatform
    {
        get => this._selectedPlatform;
        set
        {
            // Setting null clears the selection and passes null to DisplayFigure.SetShape, but
            // leaves the persisted shape name, so a later OnProjectLoadedAsync can still select
            // that name.
            if (!(this._selectedPlatform != value))
                return;
            if (value != null)
                AppSettings.Default.PlatformDetectorShape = value.Name;
            this._selectedPlatform = value;
            this.DisplayFigure.SetShape(value);
            this.OnPropertyChanged(nameof(SelectedPlatform));
        }
    }

    public PlatformSamplingMode SelectedSamplingMode
    {
        get => AppSettings.Default.PlatformDetectorMeasurementMode;
        set
        {
            if (AppSettings.Default.PlatformDetectorMeasurementMode == value)
                return;
            AppSettings.Default.PlatformDetectorMeasurementMode = value;
            this.OnPropertyChanged(nameof(SelectedSamplingMode));
            // UseAutoSampling is derived from this value, so its change has to be raised here as
            // well.
            this.OnPropertyChanged(nameof(UseAutoSampling));
        }
    }

    public bool MirrorMode
    {
        get => AppSettings.Default.PlatformDetectorMirror;
        set
        {
            if (AppSettings.Default.PlatformDetectorMirror == value)
                return;
            AppSettings.Default.PlatformDetectorMirror = value;
            // The flag is set first and the current shape is passed again afterwards, the same
            // flags-then-shape order the constructor and SelectedPlatform follow.
            this.DisplayFigure.MirrorMode = value;
            this.DisplayFigure.SetShape(this.SelectedPlatform);
            this.OnPropertyChanged(nameof(MirrorMode));
        }
    }

    public bool MirrorModeVertical
    {
        get => AppSettings.Default.PlatformDetectorMirrorVertical;
        set
        {
            if (AppSettings.Default.PlatformDetectorMirrorVertical == value)
                return;
            AppSettings.Default.PlatformDetectorMirrorVertical = value;
            this.DisplayFigure.MirrorVerticalMode = value;
            this.DisplayFigure.SetShape(this.SelectedPlatform);
            this.OnPropertyChanged(nameof(MirrorModeVertical));
        }
    }

    public PlatformOrientation SelectedOrientation
    {
        get => AppSettings.Default.PlatformDetectorOrientation;
        set
        {
            if (AppSettings.Default.PlatformDetectorOrientation == value)
                return;
            AppSettings.Default.PlatformDetectorOrientation = value;
            this.OnPropertyChanged(nameof(SelectedOrientation));
        }
    }

    public double SamplingDepth
    {
        get => AppSettings.Default.PlatformDetectorSamplingDepth;
        set
        {
            // Differences of up to 1E-10 count as no change: setting 0.5 while 0.5000000000001 is
            // stored neither writes nor notifies.
            if (Math.Abs(AppSettings.Default.PlatformDetectorSamplingDepth - value) <= 1E-10)
                return;
            AppSettings.Default.PlatformDetectorSamplingDepth = value;
            this.OnPropertyChanged(nameof(SamplingDepth));
        }
    }
    
    public int ConfidenceLimit
    {
        get => AppSettings.Default.PlatformDetectorConfidenceLimit;
        set
        {
            if (AppSettings.Default.PlatformDetectorConfidenceLimit == value)
                return;
            AppSettings.Default.PlatformDetectorConfidenceLimit = value;
            this.OnPropertyChanged(nameof(ConfidenceLimit));
        }
    }

    public ObservableCollection<string> FeatureCodes { get; }

    public string SelectedFeatureCode
    {
        get => this._selectedFeartureCode;
        set
        {
            // Null or empty input is ignored, so this setter never clears the selection.
            if (this._selectedFeartureCode == value || string.IsNullOrEmpty(value))
                return;
            
            // Removes every code that contains the new one or is contained in it, an equal entry
            // included; ToArray takes a snapshot because removing while enumerating the live
            // collection would throw. Example: with Platform and PlatformA listed, setting Plat
            // removes both and leaves only Plat.
            foreach (var w in this.FeatureCodes.Where(c => c.Contains(value) || value.Contains(c)).ToArray())
                this.FeatureCodes.Remove(w);
            
            this._selectedFeartureCode = value;
            
            if (!this.FeatureCodes.Contains(value))
                this.FeatureCodes.Add(value);
            
            this.OnPropertyChanged(nameof(SelectedFeatureCode));

        }
    }

    public string LineName
    {
        get => this._lineName;
        set
        {
            if (!(this._lineName != value))
                return;
            this._lineName = value;
            this.OnPropertyChanged(nameof(LineName));
        }
    }

    /// <summary>
    /// Always restarts with the localized default code as the selection, then appends each distinct
    /// feature code from the node's shape tracing lines without the substring pruning that
    /// SelectedFeatureCode applies.
    /// </summary>
    public void SetFeatureCodes(IAnalysis3D analysisNode)
    {
        this.FeatureCodes.Clear();
        this.FeatureCodes.Add(Localizer.Get("PlatformDetectorTool/Platform"));
        // If the default already was the selected code, the setter returns early and the selection
        // is kept.
        this.SelectedFeatureCode = this.FeatureCodes.FirstOrDefault();
        if (analysisNode == null)
            return;
        foreach (var featureCode in analysisNode.ShapeTracingLines
                     .Select(l => l.ShapeTracingLine?.FreatureCode))
        {
            if (featureCode != null && !this.FeatureCodes.Contains(featureCode))
                this.FeatureCodes.Add(featureCode);
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. Each figure whose name equals the persisted
    /// shape name is selected in turn, so with duplicate names the last one wins.
    /// </summary>
    internal ValueTask OnProjectLoadedAsync()
    {
        Logger.Info("Loading Project...");
        this.PlatformFigures.Clear();
        foreach (var platform in ProfileService.EnumeratePlatformFigures())
        {
            this.PlatformFigures.Add(platform);
            if (platform.Name == AppSettings.Default.PlatformDetectorShape)
                this.SelectedPlatform = platform;
        }

        // Falls back to the first figure only when nothing is selected; with an empty list the
        // selection stays null.
        if (this.SelectedPlatform == null) 
            this.SelectedPlatform = this.PlatformFigures.FirstOrDefault();
        
        return ValueTask.CompletedTask;
    }

    internal void OnProjectClosing()
    {
        // Only the figure list is cleared; SelectedPlatform and the persisted settings remain.
        this.PlatformFigures.Clear();
    }
    /// <summary>
    /// Open a Platform a (platform/profile).
    /// </summary>
    public CommandBase LoadProfileCommand =>
        this._loadProfileCommand ?? (this._loadProfileCommand = new DelegateCommand(this.LoadProfileExecute, this.LoadProfileCanExecute
            , nameof(LoadProfileCommand)));

    /// <summary>
    /// Always enabled.
    /// </summary>
    private bool LoadProfileCanExecute(object parameter) => true;

    private void LoadProfileExecute(object parameter)
    {
        try
        {
            // A null result ends the command without changes.
            var platformGeo = ProfileService.OpenPlatformFigureFromDialog(true);
            if (platformGeo == null)
                return;

            var fs = this.PlatformFigures;
            // Figures with the same name, compared case-insensitively, are replaced, so loading
            // Edge after EDGE leaves one entry; the new figure is appended and selected, which
            // also persists its name.
            foreach (var item in fs.Where(w => string.Equals(w.Name, platformGeo.Name, StringComparison.OrdinalIgnoreCase)).ToArray())
                fs.Remove(item);

            fs.Add(platformGeo);
            this.SelectedPlatform = platformGeo;
        }
        catch (InvalidDataException exception)
        {
            Logger.Error("Failed to load profile", exception);
            Dialogs.Show(Localizer.Get("PlatformDetectorTool/ShapeLoadingError"), Localizer.Get("PlatformDetectorTool/ShapeLoadingErrorHeader"),
                System.Windows.MessageBoxImage.Error);
        }
    }
    
    /// <summary>
    /// A new validator instance is created on every call.
    /// </summary>
    protected override FluentValidation.IValidator<PlatformDetectorSettings> Validator()
    {
        return new PlatformDetectorSettingsValidator();
    }
}
