/*
 * Tree node for one point cloud of a 3D analysis. It is built either from an SDE cloud id, which
 * carries its related scan ids and a fixed colour, or from an inspection id, which has no related
 * scans and may use the dynamic collision palette. Visibility changes are broadcast on the message
 * bus, and the colour dialog hides the cloud while it is open and restores it afterwards. Deletion
 * needs the cloud to be hidden first: HideAndDeleteSelfAsync hides it and waits, then DeleteSelf
 * removes the node, the collision metadata file and the SDE id. Commands are created lazily on
 * first access and reused.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ColorPicker;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds
{
    public class CloudNodeViewModel : TreeViewItemViewModel, IAnalysis3DCloud, ICloud
    {
        private static readonly ILog Logger = LogManager.GetLogger("CloudNodeViewModel");
        /// <summary>
        /// Fixed per constructor: false for cloud-id nodes and true for inspection nodes. It is
        /// passed to the colour dialog to decide whether the dynamic palette option is offered.
        /// </summary>
        private readonly bool _canUseDynamicColorPalette;
        /// <summary>
        /// New nodes start as displayed, so DeleteSelf throws on them until IsDisplayed has been
        /// set to false.
        /// </summary>
        private bool _isDisplayed = true;
        private DelegateCommand _toggleVisibilityCommand;
        private CommandBase _exportScansCommand;
        private CommandBase _selectColorCommand;
        private CommandBase _renameCommand;
        private CommandBase _deleteSelfCommand;
        private Color _color;
        private bool _useDynamicColorPalette;

        /// <summary>
        /// Node for a scanner cloud. RelatedScanIds is copied from cloudId.ScanList and the dynamic
        /// palette is switched off and cannot be offered.
        /// </summary>
        public CloudNodeViewModel(string analysis3DHeader, string name,
            Analysis3DCloudSource source, string relatedTrackName,
            Analysis3DCollisionMetadataEntry collisionMetadata, Color color, CloudId cloudId) : base(name)
        {
            ArgumentNullException.ThrowIfNull(cloudId);

            this.CanBeSelected = true;
            this.Analysis3DHeader = analysis3DHeader;
            this.Source = source;
            this.RelatedTrackName = relatedTrackName;
            CollisionsMetadata = collisionMetadata;
            _color = color;
            _useDynamicColorPalette = false;
            _canUseDynamicColorPalette = false;

            this.CloudId = cloudId.Id;
            this.SdeType = SdeType.CLOUD_CODE;
            this.RelatedScanIds = cloudId.ScanList.Select(s => s.Id).ToArray();
            this.PointCount = cloudId.PointCount;
        }

        /// <summary>
        /// Node for an inspection result. It has no related scans, and the dynamic palette is
        /// allowed, with its starting state taken from the caller.
        /// </summary>
        public CloudNodeViewModel(string analysis3DHeader, string name,
            Analysis3DCloudSource source, string relatedTrackName,
            Analysis3DCollisionMetadataEntry collisionMetadata, Color color, InspectionId inspectionId,
            bool useDynamicColorPalette) : base(name)
        {
            ArgumentNullException.ThrowIfNull(inspectionId);

            this.CanBeSelected = true;
            this.Analysis3DHeader = analysis3DHeader;
            this.Source = source;
            this.RelatedTrackName = relatedTrackName;
            CollisionsMetadata = collisionMetadata;
            _color = color;
            _useDynamicColorPalette = useDynamicColorPalette;
            _canUseDynamicColorPalette = true;

            this.CloudId = inspectionId.Id;
            this.SdeType = SdeType.INSPECTION_CODE;
            this.RelatedScanIds = [];
            this.PointCount = inspectionId.PointCount;
        }

        public string Analysis3DHeader { get; }

        /// <summary>
        /// Resolved through TreeViewNodeService on every access rather than stored, and it can be
        /// null, which is why DeleteSelf uses a null-conditional call.
        /// </summary>
        public IAnalysis3D Parent => TreeViewNodeService.GetParent(this);

        public string Name => this.Header;

        public Analysis3DCloudSource Source { get; }

        public string RelatedTrackName { get; }

        /// <summary>
        /// Cloud has not all points. It is a part of the scan.
        /// </summary>
        public Analysis3DCollisionMetadataEntry CollisionsMetadata { get; }

        public Guid CloudId { get; }

        public SdeType SdeType { get; }

        public Guid[] RelatedScanIds { get; }

        public long PointCount { get; }

        public bool IsDisplayed
        {
            get => _isDisplayed;
            // Returns early when the value is unchanged, so listeners get no duplicate property or
            // bus notification. Otherwise the property-changed event is raised before the bus
            // message.
            set
            {
                if (_isDisplayed == value)
                    return;

                Logger.DebugFormat("Visible = {0,5} for '{1}'", value, this.Header);
                _isDisplayed = value;
                this.OnPropertyChanged(nameof(this.IsDisplayed));
                MessageBus.RaiseScanDataVisibilityChanged(this);
            }
        }

        public ICommand ToggleVisibilityCommand => _toggleVisibilityCommand ??= new DelegateCommand(ToggleVisibilityExecute, nameof(ToggleVisibilityCommand));

        private void ToggleVisibilityExecute(object parameter)
        {
            // Delegates to LinkedScanNodeViewModel.ToggleVisibilityOfSelectedScansAndClouds with
            // this node and its parent instead of flipping IsDisplayed directly.
            LinkedScanNodeViewModel.ToggleVisibilityOfSelectedScansAndClouds(this, this.Parent);
        }

        public void UpdateVisibilityForTrack(string trackName, bool? isDisplayedOverride = null)
        {
            // for 2D scanner clouds there is no related track -> keep visibilty
            if (this.RelatedTrackName is null)
            {
                // With no override the current visibility is left as it is.
                if (isDisplayedOverride is bool isDisplayedNew)
                {
                    this.IsDisplayed = isDisplayedNew;
                }

                return;
            }

            // String.Equals here is an ordinal, case-sensitive comparison, so a cloud on "T1" is
            // hidden for "t1" or a null trackName. The override is ignored for clouds that have a
            // track.
            this.IsDisplayed = String.Equals(this.RelatedTrackName, trackName);
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    this.OnPropertyChanged(nameof(this.Color));
                    // A colour change also notifies UseDynamicColorPalette, so bindings that
                    // depend on both values are refreshed together.
                    this.OnPropertyChanged(nameof(this.UseDynamicColorPalette));
                }
            }
        }

        public bool UseDynamicColorPalette
        {
            get => _useDynamicColorPalette;
            set
            {
                if (_useDynamicColorPalette != value)
                {
                    _useDynamicColorPalette = value;
                    this.OnPropertyChanged(nameof(this.UseDynamicColorPalette));
                }
            }
        }

        public void DeleteSelf()
        {
            if (this.IsDisplayed)
            {
                throw new InvalidOperationException("cannot delete cloud when it's being displayed");
            }

            Logger.Info($"Delete cloud '{this.Name}' from analysis '{this.Analysis3DHeader}' with ID {this.CloudId}");

            // The node leaves the tree before any file or database work. If no project database is
            // open, removing the node is all that happens.
            this.Parent?.RemoveCloudNode(this);

            var project = GedoScan2Project.Current;
            var sdeDb = project?.Database;

            if (sdeDb is null)
                return;

            // The metadata file path is built from the project's object directory, the analysis
            // header and CloudId.
            var metadataFile = new FileInfo(Analysis3DCollisionMetadataEntry.GetFileNameFor(project.ObjectDirectory, this.Analysis3DHeader, this.CloudId));

            if (metadataFile.Exists)
            {
                Logger.Info("Delete collision metadata '" + metadataFile.FullName + "'");
                metadataFile.Delete();
            }

            // Both id kinds are looked up with the same Guid. If a cloud id is found it takes
            // precedence over an inspection id.
            var cloudId = sdeDb.GetCloudId(this.CloudId);
            var inspectionId = sdeDb.GetInspectionId(this.CloudId);

            if (cloudId is not null)
            {
                Logger.Info($"Delete CloudId '{this.Name}' {this.CloudId} from SDE");
                Database.RemoveId(cloudId);
                Logger.Info("Done");
            }
            else if (inspectionId is not null)
            {
                Logger.Info($"Delete InspectionId '{this.Name}' {this.CloudId} from SDE");
                Database.RemoveId(inspectionId);
                Logger.Info("Done");
            }
            else
            {
                Logger.Warn("Failed to delete the cloud");
            }

            // Saving runs even when neither id was found.
            sdeDb.Save();
        }

        public async Task HideAndDeleteSelfAsync()
        {
            if (this.IsDisplayed)
            {
                // wait until update msg is sent etc...
                this.IsDisplayed = false;
                Logger.Debug("Wait Begin");
                await Task.Delay(1000);
                Logger.Debug("Wait End");
            }

            this.DeleteSelf();
        }

        public CommandBase ExportScansCommand => _exportScansCommand ??= new Commands.Shared.ExportScansCommand(this);
        public CommandBase SelectColorCommand => _selectColorCommand ??= new DelegateAsyncCommand(SelectColorExecuteAsync, SelectColorCanExecute, nameof(SelectColorCommand));

        private bool SelectColorCanExecute(object obj)
        {
            // Terrestrial scanner clouds can be neither recoloured nor renamed. RenameCanExecute
            // applies the same rule.
            return this.Source != Analysis3DCloudSource.TerrestrialScanner;
        }

        private async Task SelectColorExecuteAsync(object parameter, CancellationToken ct)
        {
            // The cloud is hidden while the dialog is open, and the saved state is restored
            // afterwards even when the dialog is cancelled.
            var isDisplayedTemp = IsDisplayed;
            IsDisplayed = false;
            await Task.Delay(100, ct);

            var dialog = new CloudColorPickerDialog(Application.Current.MainWindow, this.Color, this.UseDynamicColorPalette, _canUseDynamicColorPalette);

            if (dialog.ShowDialog() == true)
            {
                if (dialog.SelectedColor != null)
                {
                    if (dialog.UseDynamicCollisionColor)
                    {
                        // Choosing the dynamic palette leaves the stored Color unchanged, so
                        // switching back later restores the earlier fixed colour.
                        this.UseDynamicColorPalette = true;
                    }
                    else
                    {
                        this.UseDynamicColorPalette = false;
                        this.Color = dialog.SelectedColor.Value;
                    }
                }
            }

            IsDisplayed = isDisplayedTemp;
        }

        public CommandBase RenameCommand => _renameCommand ??= new DelegateCommand(RenameExecute, RenameCanExecute, nameof(RenameCommand));

        private bool RenameCanExecute(object obj)
        {
            return this.Source != Analysis3DCloudSource.TerrestrialScanner;
        }

        private void RenameExecute(object parameter)
        {
            var dialog = new TextInputDialog(Application.Current.MainWindow, title: "RenameDialog/Title", message: "RenameDialog/Message");

            if (dialog.ShowDialog() != true)
                return;

            var text = dialog.Text;
            // Empty or whitespace-only input is ignored and the header stays as it was.
            if (string.IsNullOrWhiteSpace(text))
                return;

            this.Header = text;
        }

        public CommandBase DeleteSelfCommand => _deleteSelfCommand ??= new DelegateAsyncCommand(DeleteSelfExecuteAsync, DeleteSelfCanExecute, nameof(DeleteSelfCommand));

        private static bool DeleteSelfCanExecute(object obj)
        {
            // Deletion is unavailable while the licence runs in demo mode.
            return !AppArmor.IsDemo();
        }

        private async Task DeleteSelfExecuteAsync(object parameter, CancellationToken ct)
        {
            await this.HideAndDeleteSelfAsync();
        }
    }
}
