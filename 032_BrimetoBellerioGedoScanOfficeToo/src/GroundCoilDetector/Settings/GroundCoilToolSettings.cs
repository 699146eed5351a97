/*
 * Holds the ground coil tool's choices: the list of coil shapes, the selected shape, orientation,
 * measurement reference, name option and line name, plus a preview figure of the selected shape.
 * Orientation, measurement reference and the name option are read and written straight through
 * GroundCoilSettings.Default. The selected shape's name is stored there too, so
 * OnProjectLoadedAsync can reselect it when a project loads. Shapes come from
 * GroundCoilProfileService when a project loads or from a file through LoadProfileCommand, and
 * OnProjectClosing empties the list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using log4net;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public class GroundCoilToolSettings : ValidatableViewModelBase<GroundCoilToolSettings>
{
    private static readonly ILog Logger = LogManager.GetLogger("GroundCoilToolSettings");
    
    private CommandBase? _loadProfileCommand;
    
    public ExtendedMeasurementViewModel Display { get; }
    public ObservableCollection<GroundCoilGeometry> GroundCoilFigures { get; }
    private GroundCoilGeometry? _selectedGroundCoil;
    public GroundCoilOrientation[] GroundCoilOrientations { get; }
    public MeasurementReference[] MeasurementReferences { get; }
    public GroundCoilFigureViewModel DisplayFigure { get; }
    private string _lineName;

    public GroundCoilGeometry? SelectedGroundCoil
    {
        get
        {
            // Every read reapplies the measurement points with the current measurement reference
            // and name option, so callers such as the detection processor get points for the
            // current settings. Changing those settings does not by itself raise a change for this
            // property.
            _selectedGroundCoil?.SetMeasurementPoints(_selectedGroundCoil.MeasurementPoints.Select(x => x.Item2), 
                SelectedMeasurementReference, NameFromBackground);
            
            return _selectedGroundCoil;
        } 
        set
        {
            // The comparison is by reference, so reassigning the same figure does nothing, while a
            // different figure with equal content still updates the preview.
            if (!ReferenceEquals(_selectedGroundCoil, value))
            {
                // A null selection keeps the last stored shape name.
                if(value != null)
                    GroundCoilSettings.Default.Shape = value.Name;
                
                _selectedGroundCoil = value;
                DisplayFigure.SetShape(value);
                OnPropertyChanged();
            }
        }
    }

    public bool NameFromBackground
    {
        get => GroundCoilSettings.Default.NameFromBackGround;
        set
        {
            if (!GroundCoilSettings.Default.NameFromBackGround.Equals(value))
            {
                GroundCoilSettings.Default.NameFromBackGround = value; 
                OnPropertyChanged();
            }
        }
    }

    public GroundCoilOrientation SelectedOrientation
    {
        get => GroundCoilSettings.Default.Orientation; 
        set
        {
            if (!GroundCoilSettings.Default.Orientation.Equals(value))
            {
                GroundCoilSettings.Default.Orientation = value; 
                OnPropertyChanged();
            }
        }
    }

    public MeasurementReference SelectedMeasurementReference
    {
        get => GroundCoilSettings.Default.MeasurementReference;
        set
        {
            if (GroundCoilSettings.Default.MeasurementReference != (value))
            {
                GroundCoilSettings.Default.MeasurementReference = value;
                OnPropertyChanged();
            }
        }
    }

    public string LineName
    {
        get => _lineName;
        set
        {
            if (_lineName != value)
            {
                _lineName = value;
                OnPropertyChanged();
            }
        }
    }

    public GroundCoilToolSettings(
        ExtendedMeasurementViewModel extendedMeasurement)
    {
        GroundCoilFigures = new ObservableCollection<GroundCoilGeometry>();
        GroundCoilOrientations = new []
        {
            GroundCoilOrientation.Flat, 
            GroundCoilOrientation.FixedToRail,
            GroundCoilOrientation.Free
        };
        MeasurementReferences = new []
        {
            MeasurementReference.LeftRail, 
            MeasurementReference.RightRail, 
            MeasurementReference.CenterOfTrack
        };
        DisplayFigure = new GroundCoilFigureViewModel(null)
        {
            CanvasHeight = 150, 
            CanvasWidth = 150
        };
        Display = extendedMeasurement;
        // Any change inside the measurement display is forwarded as a change of Display, so
        // bindings on this object refresh.
        Display.PropertyChanged += (s, e) => OnPropertyChanged("Display");
    }

    
    internal ValueTask OnProjectLoadedAsync()
    {
        GroundCoilFigures.Clear();
        SelectedGroundCoil = null;
        foreach (var figure in GroundCoilProfileService.EnumerateGroundCoilFigures())
        {
            GroundCoilFigures.Add(figure);
            // When several figures share the stored name, the last one wins; the loop selects
            // through the property setter, which also redraws the preview.
            if(figure.Name == GroundCoilSettings.Default.Shape)
                SelectedGroundCoil = figure;
        }

        // The first figure is used only as a fallback when no selection is set; with an empty list
        // and no selection, the selection stays null.
        if (SelectedGroundCoil is null)
            SelectedGroundCoil = GroundCoilFigures.FirstOrDefault();

        return ValueTask.CompletedTask;
    }


    internal void OnProjectClosing()
    {
        GroundCoilFigures.Clear();
    }

    public CommandBase LoadProfileCommand => 
        _loadProfileCommand ??= new DelegateCommand(
            LoadProfileExecute, LoadProfileCanExecute, 
            "LoadProfileCommand");

    private bool LoadProfileCanExecute(object parameter)
    {
        return true;
    }
    private void LoadProfileExecute(object parameter)
    {
        try
        {
            // A null result means nothing was picked, and the list is left unchanged.
            var groundCoilGeo = GroundCoilProfileService.OpenGroundCoilFigureFromDialog(autoSave: true);
            if(groundCoilGeo is null)
                return;
                
            var figures = GroundCoilFigures;
            // A loaded shape replaces every listed shape with the same name, compared
            // case-insensitively, so the list holds exactly one shape of that name afterwards;
            // ToArray copies the matches so that removing them does not disturb the enumeration.
            var existing = figures.Where(w =>
                string.Equals(w.Name, groundCoilGeo.Name, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var euro in existing)
            {
                figures.Remove(euro);
            }
            figures.Add(groundCoilGeo);
            SelectedGroundCoil = groundCoilGeo;
        }
        catch (InvalidDataException e)
        {
            // Only InvalidDataException is caught here: it is logged and shown in an error dialog,
            // while other exceptions propagate to the caller.
            Logger.Error("Failed to load profile", e);
            Dialogs.Show(Localizer.Get("GroundCoilTool/ShapeLoadingError"),
                Localizer.Get("GroundCoilTool/ShapeLoadingErrorHeader"), 
                icon: MessageBoxImage.Error);
        }
    }

    protected override IValidator<GroundCoilToolSettings> Validator() => new GroundCoilToolSettingsValidator();
}
