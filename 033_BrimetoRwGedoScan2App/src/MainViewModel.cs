/*
 * Acts as the main window's view model: it holds the docked documents, builds the tool panes and
 * commands lazily on first read, and tracks the open project, from which it derives the window
 * title. It reacts to static message-bus events. A loaded project removes the start page and shows
 * the project explorer. A closing project clears the documents, hides every tool and brings the
 * start page back. A single tree selection is routed to the measurement or fix-point information
 * pane. Closing runs in a modal progress dialog whose task raises the closing event on the UI
 * dispatcher, then clears Project and closes the project.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.App.Jumplist;
using Brimeto.Rw.GedoScan2.App.StartPage;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Utils;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring;
using Brimeto.Rw.GedoScan2.Ui.Cloud.TID;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Services.DiskSpaceMonitoring;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.App;

public sealed class MainViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Created in the constructor and released in Dispose.
    /// </summary>
    private readonly DiskSpaceMonitoringService _diskSpaceMonitoringService;
    /// <summary>
    /// Filled once by the Tools getter and kept, so the list always holds the panes that existed on
    /// its first read.
    /// </summary>
    private List<IAvalonTool>? _tools;
    private ProjectExplorerTool? _projectExplorer;
    private Analysis3DTool? _analysis3D;
    private MeasurementInformationViewModel? _measurementInfo;
    private FixPointInformationViewModel? _fixpointInfo;
    private Profile2DTool? _profile2D;
    private SeuratUploadsTool? _uploads;
    private GedoScan2Project? _project;
    private string _windowTitle = Appdata.ApplicationDisplayName;
    private ICommand? _newProjectCommand;
    private ICommand? _openProjectCommand;
    private ICommand? _closeProjectCommand;
    private ICommand? _resetViewCommand;
    private ICommand? _showSettingsCommand;
    private ICommand? _contactSupportCommand;
    private ICommand? _gatherLogFilesCommand;
    private ICommand? _aboutCommand;
    private ICommand? _pluginsCommand;
    private ICommand? _showTemplateAdministrationCommand;
    private ICommand? _showProjectPropertiesCommand;

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("MainViewModel");

    /// <summary>
    /// Each constructor overwrites this, so the most recently built instance is the one exposed.
    /// </summary>
    public static MainViewModel? Instance { get; private set; }

    /// <summary>
    /// Holds the start page and any other docked documents; cleared whenever a project closes.
    /// </summary>
    public ObservableCollection<IAvalonDocument> Documents { get; } = [];

    public MainViewModel()
    {
        // A second construction is only logged; Instance is still replaced below.
        if (Instance != null)
        {
            Logger.Error("Multiple MainViewModels loading");
        }

        Instance = this;

        _diskSpaceMonitoringService = new DiskSpaceMonitoringService();
        // Resolved from the service locator, so the services must be configured before the main
        // window creates this view model.
        Authentication = ServiceLocator.Services.GetRequiredService<AuthenticationViewModel>();

        MessageBus.ProjectLoaded += MessageBusOnProjectLoaded;
        MessageBus.ProjectClosing += MessageBusOnProjectClosing;
        MessageBus.DataTreeSelectionChanged += MessageBusOnDataTreeSelectionChangedAsync;
    }

    /// <summary>
    /// Reads the pane fields with the null-forgiving operator, so the information panes must
    /// already exist (for example, created by reading Tools) before a selection event arrives.
    /// </summary>
    private ValueTask MessageBusOnDataTreeSelectionChangedAsync(object? sender, DataTreeSelectionChangedEventArgs e)
    {
        var selection = e.Selection;
        // Zero or several selected items clear and hide both information panes.
        if (selection.Count != 1)
        {
            _measurementInfo!.Measurement = null;
            _measurementInfo.IsVisible = false;
            _fixpointInfo!.CurrentFixPointNode = null;
            _fixpointInfo.IsVisible = false;
            return ValueTask.CompletedTask;
        }

        var item = selection.SelectedItems[0];
        switch (item)
        {
            // A parent measurement node shows its first child; a parent with no children fails
            // this guard and is tried against the later cases.
            case ParentMeasurementNodeViewModel vm when vm.Nodes.Count > 0:
                _measurementInfo!.Measurement = vm.Nodes[0];
                _fixpointInfo!.CurrentFixPointNode = null;
                break;
            case MeasurementNodeViewModel mvm:
                _measurementInfo!.Measurement = mvm;
                _fixpointInfo!.CurrentFixPointNode = null;
                break;
            case FixPointsNodeViewModel fpvm:
                _measurementInfo!.Measurement = null;
                _fixpointInfo!.CurrentFixPointNode = fpvm;
                break;
            default:
                _measurementInfo!.Measurement = null;
                _fixpointInfo!.CurrentFixPointNode = null;
                break;
        }

        // The measurement pane shows when the measurement, or failing that its mother node, has
        // raw data; a node without RawData whose MotherNode has RawData still shows the pane.
        _measurementInfo.IsVisible = _measurementInfo.Measurement?.RawData != null
                                     || _measurementInfo.Measurement?.MotherNode?.RawData != null;
        _fixpointInfo.IsVisible = _fixpointInfo.CurrentFixPointNode is not null;

        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// A startup file name property loads the jump list and, if the file exists, opens the project
    /// at once without showing the start page; a missing property or missing file shows the start
    /// page instead.
    /// </summary>
    public override void OnLoaded(object sender)
    {
        var properties = System.Windows.Application.Current.Properties;
        if (properties.Contains("StartupFilename"))
        {
            JumpListManager.EnsureLoaded();
            if (properties["StartupFilename"] is string path && File.Exists(path))
            {
                OpenProjectCommand.Execute(path);
                return;
            }
        }

        ShowStartPage();
    }

    public AuthenticationViewModel Authentication { get; }

    public string WindowTitle
    {
        get => _windowTitle;
        private set
        {
            if (_windowTitle != value)
            {
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }
    }

    /// <summary>
    /// Order is explorer, 3D view, the 3D view's own sub-tools, measurement info, fix-point info,
    /// 2D profile, upload jobs; reading this creates every pane.
    /// </summary>
    public List<IAvalonTool> Tools => _tools ??=
    [
        ProjectExplorer,
        Analysis3D,
        ..Analysis3D.Tools,
        MeasurementInformation,
        FixPointInformation,
        Profile2DTool,
        Uploads
    ];

    public ProjectExplorerTool ProjectExplorer => _projectExplorer ??= new ProjectExplorerTool();

    public Analysis3DTool Analysis3D => _analysis3D ??= new Analysis3DTool();

    public MeasurementInformationViewModel MeasurementInformation => _measurementInfo ??= new MeasurementInformationViewModel();

    public FixPointInformationViewModel FixPointInformation => _fixpointInfo ??= new FixPointInformationViewModel();

    public Profile2DTool Profile2DTool => _profile2D ??= new Profile2DTool();

    public SeuratUploadsTool Uploads => _uploads ??= new SeuratUploadsTool(ServiceLocator.Services.GetRequiredService<ISeuratUploadCollections>());

    /// <summary>
    /// Uses reference comparison; setting a project gives a title such as "Name - ProjectName", and
    /// null resets it to the bare application name.
    /// </summary>
    public GedoScan2Project? Project
    {
        get => _project;
        set
        {
            if (!ReferenceEquals(_project, value))
            {
                _project = value;
                OnPropertyChanged(nameof(Project));
                WindowTitle = value is null
                    ? Appdata.ApplicationDisplayName
                    : $"{Appdata.ApplicationDisplayName} - {value.ProjectName}";
            }
        }
    }

    /// <summary>
    /// Project-related commands receive this view model; the others are built without it.
    /// </summary>
    public ICommand NewProjectCommand => _newProjectCommand ??= new NewProjectCommand(this);

    public ICommand OpenProjectCommand => _openProjectCommand ??= new OpenProjectCommand(this);

    public ICommand CloseProjectCommand => _closeProjectCommand ??= new CloseProjectCommand(this);

    public ICommand ShowProjectPropertiesCommand => _showProjectPropertiesCommand ??= new ShowProjectPropertiesCommand(this);

    public ICommand ResetLayoutCommand => _resetViewCommand ??= new ResetLayoutCommand();

    public ICommand ShowSettingsCommand => _showSettingsCommand ??= new ShowSettingsCommand();

    public ICommand ContactSupportCommand => _contactSupportCommand ??= new ContactSupportCommand();

    public ICommand GatherLogFilesCommand => _gatherLogFilesCommand ??= new GatherLogFilesCommand();

    public ICommand AboutCommand => _aboutCommand ??= new AboutCommand();

    public ICommand PluginsCommand => _pluginsCommand ??= new PluginsCommand();

    public ICommand ShowTemplateAdministrationCommand => _showTemplateAdministrationCommand ??= new ShowTemplateAdministrationCommand();

    /// <summary>
    /// Close the current project
    /// </summary>
    public void CloseCurrentProject()
    {
        // With no open project, no progress dialog is shown.
        if (Project is null)
        {
            return;
        }

        var title = Localizer.Get("Menu/CloseProject") + " ...";
        var owner = System.Windows.Application.Current.MainWindow;
        var dlg = new ProgressDialog(title, new CloseProjectTask(this), false, owner);
        // Blocks until CloseProjectTask has finished.
        dlg.ShowDialog();
    }

    private void MessageBusOnProjectLoaded(object? sender, ProjectChangedEventArgs e)
    {
        Logger.Info("Loading Project...");

        CloseStartPage();
        ProjectExplorer.IsVisible = true;
    }

    /// <summary>
    /// Failures are logged and not rethrown, so the closing sequence in CloseProjectTask carries
    /// on.
    /// </summary>
    private void MessageBusOnProjectClosing(object? sender, ProjectChangedEventArgs args)
    {
        try
        {
            Documents.Clear();
            // Hides every tool in the list, including the 3D sub-tools.
            Tools.ForEach(t => t.IsVisible = false);
            ShowStartPage();
        }
        catch (Exception ex)
        {
            Logger.Error("error while closing the project", ex);
        }
    }

    /// <summary>
    /// Reuses an existing start page, so Documents never gains a second one through this method.
    /// </summary>
    private void ShowStartPage()
    {
        var existingStartPage = Documents.OfType<StartPageViewModel>().FirstOrDefault();
        if (existingStartPage is not null)
        {
            existingStartPage.IsVisible = true;
            return;
        }

        var startPage = new StartPageViewModel();
        Documents.Add(startPage);
        startPage.IsVisible = true;
    }

    internal void CloseStartPage()
    {
        // Iterates over a copy because removing from the collection while enumerating it would
        // throw.
        foreach (var startPage in Documents.OfType<StartPageViewModel>().ToList())
        {
            Documents.Remove(startPage);
        }
    }

    public void Dispose()
    {
        // The 3D tool is disposed only if it was ever created.
        _analysis3D?.Dispose();
        _diskSpaceMonitoringService?.Dispose();
    }

    /// <summary>
    /// Runs the closing sequence inside the progress dialog and marshals every UI-bound step
    /// through the dispatcher it captured.
    /// </summary>
    private sealed class CloseProjectTask : IProgressAsyncTask
    {
        private readonly Dispatcher _dispatcher;
        private readonly MainViewModel _vm;
        private readonly GedoScan2Project _project;

        public CloseProjectTask(MainViewModel vm)
        {
            // Captures the dispatcher of the constructing thread, the UI thread when built from
            // CloseCurrentProject, so work in RunAsync can return to it.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _vm = vm;
            // Takes the project at construction time and throws ArgumentException when the view
            // model or its project is null.
            _project = vm?.Project ?? throw new ArgumentException(vm?.ToString(), nameof(vm));
        }

        public async Task RunAsync(IProgress<ProgressInfo>? progressCallback, CancellationToken ct)
        {
            try
            {
                var project = _project;
                // The directory is captured before closing so the optional flush can still use it
                // afterwards.
                var projectDir = new DirectoryInfo(project.BaseDirectory);

                Logger.InfoFormat("Closing project '{0}'", project.Filename);

                try
                {
                    // Invoke runs the raise on the UI thread and returns its task, which is then
                    // awaited; subscriber failures are logged and closing continues.
                    await _dispatcher.Invoke(() => MessageBus.RaiseProjectClosingAsync(project));
                }
                catch (Exception ex)
                {
                    Logger.Error("error while closing the project", ex);
                }

                // Clearing Project on the UI thread resets the window title before the project
                // object itself is closed.
                _dispatcher.Invoke(() => _vm.Project = null!);
                project.Close();

                Logger.Info("SDE Database successfully disposed.");

                // The flush of pending writes is done only when this setting is enabled.
                if (AppSettings.Default.FlushPendingWritesOnProjectClosing)
                {
                    WindowsFileApi.TryFlushPendingWritesToDisk(projectDir);
                }
            }
            catch (Exception e)
            {
                // Any other failure is shown in the exception dialog together with the log files
                // from Appdata.EnumerateLogFiles.
                _dispatcher.Invoke(() => ExceptionDialog.ShowDialog(e, "support@vendor.example", Appdata.EnumerateLogFiles(true, false)));
            }
        }
    }
}
