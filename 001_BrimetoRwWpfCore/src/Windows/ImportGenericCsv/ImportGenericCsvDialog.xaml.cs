/*
 * Code-behind for a CSV import window that previews a file in a grid and turns it into tracks
 * through ImportGenericCsvViewModel. The constructor creates the view model, and each change to
 * its DisplayContent rebuilds the grid columns. On first load the window passes it the file name
 * and fills its format list from a common and a user directory. On OK a new format can be saved
 * under a name the user types. After a true DialogResult, the caller pulls data points or tracks
 * through the public methods, and both data paths must be assigned before the window is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.FormatDescriptions;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv;

/// <summary>
/// Interaction logic for ImportGenericCsvDialog.xaml
/// </summary>
public partial class ImportGenericCsvDialog
{
    private const string DisplayContentPropertyName = nameof(ImportGenericCsvViewModel.DisplayContent);

    private ImportGenericCsvViewModel _dataContext;
    private readonly FileInfo _fileInfo;

    [Obsolete("CTOR for Designer only")]
    public ImportGenericCsvDialog()
    {
        InitializeComponent();
    }

    public ImportGenericCsvDialog(FileInfo fileInfo, Window owner = null)
    {
        // firstly, initialize the component
        InitializeComponent();

        // set the owner of the dialog
        Owner = owner ?? Application.Current.MainWindow;

        // handle the event when a datacontext is set
        DataContextChanged += (_, e) => OnDataContextChanged(e.NewValue);

        // register for load so that events will not be lost
        Loaded += OnLoaded;

        // create the view model and initialize the window
        DataContext = new ImportGenericCsvViewModel();
        // Assigned after the view model is set but before Loaded can fire, so OnLoaded sees both.
        _fileInfo = fileInfo;
    }

    /// <summary>
    /// Read on load for shared formats; a null, blank or missing directory means none are loaded.
    /// </summary>
    public string ApplicationCommonDataPath { get; set; }

    /// <summary>
    /// Also where new formats are saved; while it is null, no format is ever saved.
    /// </summary>
    public string ApplicationUserDataPath { get; set; }

    /// <summary>
    /// Valid only after the dialog has closed with OK. ValidateContext throws otherwise, including
    /// before the dialog has been shown, when DialogResult is still null.
    /// </summary>
    public IEnumerable<TrackDataPoint> EnumerateDataPoints()
    {
        ValidateContext();

        return _dataContext.EnumerateTrackData();
    }

    public BSplineTrack GenerateTrack(double minDistance)
    {
        ValidateContext();

        return _dataContext.GenerateTrack(minDistance);
    }

    public IEnumerable<BSplineTrack> GenerateTracks(double minDistance)
    {
        ValidateContext();

        return _dataContext.GenerateTracks(minDistance);
    }

    private void ValidateContext()
    {
        if (DialogResult != true)
        {
            throw new InvalidOperationException("dialog result: " + DialogResult);
        }

        if (_dataContext == null)
        {
            throw new InvalidOperationException("no data context set");
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_dataContext == null || _fileInfo == null)
        {
            return;
        }

        // Unsubscribed only after the guard passes, so a load without a view model or file leaves
        // the handler in place.
        Loaded -= OnLoaded;

        // set the file to import
        _dataContext.FileName = _fileInfo.FullName;

        // Read the format descriptions from the given application paths and populate the ComboBox
        var importCsvTrackFormats = LoadFormats(ApplicationCommonDataPath).ToList();
        // Common formats come first in the list, then user formats; the combo box stays hidden
        // when neither directory yields any.
        importCsvTrackFormats.AddRange(LoadFormats(ApplicationUserDataPath));

        if (importCsvTrackFormats.Count > 0)
        {
            importCsvTrackFormats.ForEach(_dataContext.FormatDescriptions.Add);
            _dataContext.ShowFormatDescriptionsComboBox = true;
        }
    }

    private static IEnumerable<ImportCsvTrackFormat> LoadFormats(string path)
    {
        // no directory specified
        if (string.IsNullOrWhiteSpace(path))
        {
            return Array.Empty<ImportCsvTrackFormat>();
        }

        // parameter is no directory, return
        var directoryInfo = new DirectoryInfo(path);
        if (!directoryInfo.Exists)
        {
            return Array.Empty<ImportCsvTrackFormat>();
        }

        // return all found formats
        return ImportCsvTrackFormat.LoadAll(directoryInfo);
    }

    private void OnDataContextChanged(object dataContext)
    {
        if (_dataContext != null)
        {
            _dataContext.PropertyChanged -= DataContextOnPropertyChanged;
        }

        // A context of any other type leaves _dataContext null, which makes the public methods
        // throw and the load handler return early.
        _dataContext = dataContext as ImportGenericCsvViewModel;
        if (_dataContext != null)
        {
            _dataContext.PropertyChanged += DataContextOnPropertyChanged;
            // Raised by hand so the grid gets columns for content that is already present when the
            // context is set.
            DataContextOnPropertyChanged(this, new PropertyChangedEventArgs(DisplayContentPropertyName));
        }
    }

    private void DataContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var vm = this._dataContext;
        if (vm is null)
        {
            return;
        }

        if (e.PropertyName == DisplayContentPropertyName)
        {
            DataContextOnDisplayContentChanged(vm);
        }
    }

    private void DataContextOnDisplayContentChanged(ImportGenericCsvViewModel vm)
    {
        // Columns are always cleared first, so an empty or null preview leaves the grid with no
        // columns.
        this.DataGrid.Columns.Clear();
        if (vm.DisplayContent == null || vm.DisplayContent.Count == 0)
        {
            return;
        }

        // The first row fixes the column count. Column i takes its header from vm.Columns[i],
        // binds to Data[i] of each row, and shows that cell's errors through INotifyDataErrorInfo.
        var columnCount = vm.DisplayContent[0].Length;

        for (int i = 0; i < columnCount; ++i)
        {
            var column = new DataGridTextColumn
            {
                Header = vm.Columns[i],
                Binding = new Binding($"Data[{i}]")
                {
                    ValidatesOnNotifyDataErrors = true
                }
            };
            this.DataGrid.Columns.Add(column);
        }
    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
        var vm = _dataContext;
        // The button also has OkCommand bound; checking CanExecute here keeps the click from
        // closing the dialog when the command would refuse.
        if (vm is null || !vm.OkCommand.CanExecute(null))
        {
            return;
        }

        // see if we want to save and check if the format description is new
        if (ShouldSaveSelectedFormat())
        {
            SaveSelectedFormat();
        }

        // Set even when the user declines to name the format, so saving is optional and never
        // blocks the import.
        DialogResult = true;
    }

    private bool ShouldSaveSelectedFormat()
    {
        if (ApplicationUserDataPath is null)
        {
            return false;
        }

        return _dataContext?.FormatDescription?.IsNew() == true;
    }

    private void SaveSelectedFormat()
    {
        // ask user for a filename
        var inputValidator = new TextInputDialog.FilenameInputValidator();
        var inputDialog = new TextInputDialog.TextInputDialog(this, $"{nameof(ImportGenericCsvDialog)}/SaveFormatDescriptionTitle", $"{nameof(ImportGenericCsvDialog)}/SaveFormatDescriptionMessage", inputValidator);

        // a result is found, save to selected
        if (inputDialog.ShowDialog() != true)
        {
            return;
        }

        // create directory if it does not exists
        if (!Directory.Exists(ApplicationUserDataPath))
        {
            Directory.CreateDirectory(ApplicationUserDataPath);
        }

        // save the format description under the given name
        var formatDescription = _dataContext.FormatDescription;
        // The typed name is written onto the selected format object itself before it is saved into
        // the user directory.
        formatDescription.Name = inputDialog.Text;
        formatDescription.SaveTo(new DirectoryInfo(ApplicationUserDataPath));
    }
}
