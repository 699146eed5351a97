/*
 * The view model of the upload dialog: the online projects with their quota, the selectable
 * tracks, scans and clouds of one 3D analysis, the point cloud name and the active coordinate
 * system. SafeOnLoadedAsync fills the project list from the Scan Data client and keeps IsBusy set
 * while it loads; a failed load is logged and leaves the list empty. The size estimate counts the
 * selected points at the LAS 1.4 colour record size (36 bytes), an upper bound for the LAZ files.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using FluentValidation;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Commands;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.TGL.Wpf;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog;

internal sealed class RealityCaptureUploadViewModel : ValidatableViewModelBase<RealityCaptureUploadViewModel>
{
    private const long BytesPerPoint = 36;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(RealityCaptureUploadViewModel));

    private readonly IScanDataSdkClient _client;
    private bool _isBusy;
    private BrimetoConnectProjectViewModel? _selectedConnectProject;
    private string _pointCloudName;

    public RealityCaptureUploadViewModel(IAnalysis3D analysis)
    {
        ArgumentNullException.ThrowIfNull(analysis);
        _client = ServiceLocator.Services!.GetRequiredService<IScanDataSdkClient>();
        CoordinateSystem = ServiceLocator.Services!.GetService<IGeodeticCoordinateSystem>()?.ActiveCoordinateSystem;
        _pointCloudName = analysis.Header;

        UploadItems = new ObservableCollection<UploadItemViewModel>(
            analysis.LinkedTracks.Select(t => new UploadItemViewModel(true, t))
                .Concat(analysis.LinkedScans.Select(s => new UploadItemViewModel(true, s)))
                .Concat(analysis.Clouds.Select(c => new UploadItemViewModel(true, (ICloud)c))));
        foreach (var item in UploadItems)
        {
            item.PropertyChanged += (_, _) => OnPropertyChanged(nameof(EstimatedUploadItemsSize));
        }

        StartUploadCommand = new StartUploadCommand(this);
        ReloadConnectProjectsCommand = new ReloadConnectProjectsCommand(this);
        ValidateAll();
    }

    public ObservableCollection<BrimetoConnectProjectViewModel> BrimetoConnectProjects { get; } = new();

    public ObservableCollection<UploadItemViewModel> UploadItems { get; }

    public GeodeticCoordinateSystemViewModel? CoordinateSystem { get; }

    public ICommand StartUploadCommand { get; }

    public ICommand ReloadConnectProjectsCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            _isBusy = value;
            OnPropertyChangedWithoutValidation();
        }
    }

    public BrimetoConnectProjectViewModel? SelectedConnectProject
    {
        get => _selectedConnectProject;
        set
        {
            if (_selectedConnectProject != null)
            {
                _selectedConnectProject.PropertyChanged -= SelectedConnectProjectOnPropertyChanged;
            }

            _selectedConnectProject = value;
            if (value != null)
            {
                value.PropertyChanged += SelectedConnectProjectOnPropertyChanged;
            }

            OnPropertyChanged();
            OnPropertyChangedWithoutValidation(nameof(AvailableQuota));
        }
    }

    public string PointCloudName
    {
        get => _pointCloudName;
        set
        {
            _pointCloudName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Quota of the selected project that its account has not used yet.</summary>
    public FileSize AvailableQuota
        => _selectedConnectProject is { } p ? new FileSize(p.Quota.Bytes - p.QuotaUsedByAccount.Bytes) : default;

    public FileSize EstimatedUploadItemsSize
        => new(UploadItems.Where(w => w.IsSelected).Sum(s => s.ScanPointCount) * BytesPerPoint);

    /// <summary>Loads the online projects; errors are logged, so the dialog stays usable for a reload.</summary>
    public async Task SafeOnLoadedAsync()
    {
        IsBusy = true;
        try
        {
            foreach (var project in await _client.GetProjectsAsync())
            {
                BrimetoConnectProjects.Add(new BrimetoConnectProjectViewModel(project));
            }

            SelectedConnectProject = BrimetoConnectProjects.FirstOrDefault();
        }
        catch (Exception e)
        {
            Logger.Error("Loading the Brimeto Connect projects failed", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    protected override IValidator<RealityCaptureUploadViewModel> Validator() => new UploadValidator();

    private void SelectedConnectProjectOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChangedWithoutValidation(nameof(AvailableQuota));
        // StartUploadCommand listens on SelectedConnectProject; its Status changes when the quota has loaded.
        OnPropertyChangedWithoutValidation(nameof(SelectedConnectProject));
    }

    private sealed class UploadValidator : AbstractValidator<RealityCaptureUploadViewModel>
    {
        public UploadValidator()
        {
            RuleFor(vm => vm.PointCloudName).NotEmpty();
            RuleFor(vm => vm.SelectedConnectProject).NotNull();
        }
    }
}
