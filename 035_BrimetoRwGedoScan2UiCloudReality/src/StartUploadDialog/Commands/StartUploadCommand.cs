/*
 * Checks and starts a point-cloud upload from the dialog. CanExecute allows it only when the view
 * model has no validation errors, is not busy and has a selected project whose status is Valid.
 * DoExecute checks the same state again, then checks the online quota and local disk space, and
 * creates a fresh local storage directory. It builds the upload request, sorts the selected items
 * into linked tracks, linked scans and clouds, and runs a PrepareUploadTask inside a modal
 * progress dialog. The owning window, passed as the command parameter, gets its DialogResult from
 * the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Cloud;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Commands
{
    /// <summary>
    /// Command to start the upload process on the Reality Capture dialog.
    /// </summary>
    internal sealed class StartUploadCommand : CommandBase
    {
        private readonly RealityCaptureUploadViewModel _vm;
        private readonly ICallarelActivitiesService _activitiesService;
        private readonly IApplicationInfo _appInfo;

        /// <summary>
        /// Constructs a command to execute the upload process on the Reality Capture dialog.
        /// </summary>
        /// <param name="vm">View model object of the dialog.</param>
        public StartUploadCommand(RealityCaptureUploadViewModel vm)
        {
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            // Registers with the base class the view model state this command depends on.
            // AvailableQuota is not read by CanExecute, but it feeds the quota check in DoExecute.
            base.ListenOnValidationErrors(vm);
            base.ListenOn<RealityCaptureUploadViewModel, bool>(vm, v => v.IsBusy);
            base.ListenOn<RealityCaptureUploadViewModel, BrimetoConnectProjectViewModel>(vm, v => v.SelectedConnectProject);
            base.ListenOn<RealityCaptureUploadViewModel, FileSize>(vm, v => v.AvailableQuota);

            // Both services come from the global ServiceLocator when the command is built.
            // GetRequiredService throws if either one is not registered by then.
            _activitiesService = ServiceLocator.Services.GetRequiredService<ICallarelActivitiesService>();
            _appInfo = ServiceLocator.Services.GetRequiredService<IApplicationInfo>();
        }

        /// <summary>
        /// The checks run cheapest first, and each one only adds a reason to refuse. Errors, busy,
        /// no project and an invalid project each disable the command.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (_vm.HasErrors)
            {
                return false;
            }

            if (_vm.IsBusy)
            {
                return false;
            }

            var selectedConnectProject = this.SelectedConnectProject;
            return selectedConnectProject != null && selectedConnectProject.Status == BrimetoConnectProjectStatus.Valid;
        }

        /// <summary>
        /// Returns the view model representing the selected Brimeto Connect project.
        /// </summary>
        public BrimetoConnectProjectViewModel SelectedConnectProject => _vm.SelectedConnectProject;

        /// <summary>
        /// Returns selected Upload Items.
        /// </summary>
        public IEnumerable<UploadItemViewModel> SelectedUploadItems
            => _vm.UploadItems.Where(w => w.IsSelected);

        /// <summary>
        /// Returns the chosen point cloud name.
        /// </summary>
        public string PointCloudName => _vm.PointCloudName;

        /// <summary>
        /// Returns the coordinate system as CSIB.
        /// </summary>
        public string CoordinateSystemCsibBase64 => _vm.CoordinateSystem?.GeodeticCoordinateSystem?.Csib?.Base64;

        /// <summary>
        /// Expects the dialog window as parameter, because that window owns the progress, message
        /// and exception dialogs and receives the DialogResult.
        /// </summary>
        protected override void DoExecute(object parameter)
        {
            // Throws without a message if the activities service cannot be initialized, so no
            // storage is prepared.
            if (!_activitiesService.EnsureInitialized())
            {
                throw new InvalidOperationException();
            }

            Window activeWindow = (Window)parameter;

            var connectProject = SelectedConnectProject;
            var uploadItems = SelectedUploadItems.ToArray();
            // Repeats the project check from CanExecute, because state may change between the
            // enabling check and the click. An empty selection also returns here without any
            // message.
            if (connectProject == null || connectProject.Status != BrimetoConnectProjectStatus.Valid || uploadItems.Length == 0)
            {
                return;
            }

            // Returns early when the user declines the quota warning or local space is too small,
            // before any directory is created.
            if (!HasSufficientLocalAndOnlineStorage())
            {
                return;
            }

            GedoScan2Project project = GedoScan2Project.Current;
            // Creates a new timestamped directory under the temp upload root, which the request
            // uses as its local staging area.
            string localStorage = SeuratUploadStorageSpace.GetNewUploadDirectory();
            // Continuous upload and deletion of point cloud data are always set to true for
            // uploads started from this dialog.
            var request = new BrimetoSeuratUploadRequest(
                brimetoConnectProjectId: connectProject.ProjectId,
                pointCloudName: this.PointCloudName,
                localStorage: localStorage,
                coordinateSystemCsibBase64: this.CoordinateSystemCsibBase64,
                clientApplicationName: _appInfo.ApplicationFriendlyName,
                clientApplicationVersion: _appInfo.Version.ToString(),
                isContinuousUpload: true,
                isDeletePointCloudData: true);

            base.Logger.InfoFormat("Prepared storage space     {0}", localStorage);
            base.Logger.InfoFormat("Selected connect project   {0}", request.BrimetoConnectProjectId);
            base.Logger.InfoFormat("Selected point cloud name  {0}", request.PointCloudName);
            base.Logger.InfoFormat("Selected coordinate system {0}", request.CoordinateSystemCsibBase64);
            base.Logger.InfoFormat("Application info           {0} {1}", request.ClientApplicationName, request.ClientApplicationVersion);
            base.Logger.InfoFormat("Is continuous upload mode  {0}", request.IsContinuousUpload);

            // Each item's Content must match exactly one of the three interfaces. For example, 2
            // tracks and 1 cloud among 3 items gives 3 = 3 and passes. An item of another type
            // gives 2 ≠ 3 and throws, listing all the content type names.
            var selectedLinkedTracks = uploadItems.Select(s => s.Content).OfType<ILinkedTrack>().ToArray();
            var selectedLinkedScans = uploadItems.Select(s => s.Content).OfType<ILinkedScan>().ToArray();
            var selectedClouds = uploadItems.Select(s => s.Content).OfType<ICloud>().ToArray();
            if (selectedLinkedTracks.Length + selectedLinkedScans.Length + selectedClouds.Length != uploadItems.Count())
            {
                string actualTypes = string.Join(", ", uploadItems.Select(s => s.Content).Select(t => t.GetType().Name));
                throw new ApplicationException("unknown upload content [" + actualTypes + "]");
            }

            // The task gets the split content arrays and the current project's database. It runs
            // while the progress dialog is shown.
            PrepareUploadTask task = new(base.Logger, request, _activitiesService, selectedLinkedTracks, selectedLinkedScans, selectedClouds, project.Database);
            ProgressDialog dialog = new(Localizer.Get("RealityCaptureDialog/PreparingYourUpload"), task, true, activeWindow);
            dialog.ShowDialog();
            // A failure in preparation shows the exception dialog with the application's log files
            // attached, then closes the owning window with false.
            if (dialog.Exception != null)
            {
                var logFiles = Appdata.EnumerateLogFiles(true, true);
                ExceptionDialog.ShowDialog(dialog.Exception, "railway_support@vendor.example", logFiles);
                activeWindow.DialogResult = false;
            }

            // Only a successful preparation shows the message that the upload continues in the
            // background, and passes true on to the owning window.
            if (dialog.DialogResult == true)
            {
                Dialogs.Show(Localizer.Get("RealityCaptureDialog/YourUploadContinuesInBackground"), Localizer.Get("RealityCaptureDialog/Title"), owner: activeWindow);
                activeWindow.DialogResult = dialog.DialogResult;
            }
        }

        /// <summary>
        /// Exceeding the online quota is only a warning the user can accept with OK. Exceeding
        /// local free space always stops the upload. Both checks use strict greater-than, so equal
        /// sizes pass. For example, an estimate of 12 GB against a 10 GB quota and 8 GB free shows
        /// the warning, and after OK it returns false with the disk error.
        /// </summary>
        private bool HasSufficientLocalAndOnlineStorage()
        {
            FileSize estimatedUploadSize = _vm.EstimatedUploadItemsSize;
            FileSize maxOnlineSpace = _vm.AvailableQuota;
            // This is the free space of the drive that holds the temp upload root, where
            // GetNewUploadDirectory creates the staging directory.
            FileSize maxLocalSpace = SeuratUploadStorageSpace.GetAvailableFreeDiskSpace();

            if (estimatedUploadSize.Bytes > maxOnlineSpace.Bytes)
            {
                base.Logger.WarnFormat("Estimated upload size {0} exceeds quota {1}", estimatedUploadSize, maxOnlineSpace);
                if (Dialogs.Show(
                    Localizer.Get("RealityCaptureDialog/EstimatedSizeExceedsQuota"),
                    Localizer.Get("Common/Error"),
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning) != MessageBoxResult.OK)
                {
                    return false;
                }
            }

            if (estimatedUploadSize.Bytes > maxLocalSpace.Bytes)
            {
                base.Logger.ErrorFormat("Estimated upload size {0} exceeds local disk space {1}", estimatedUploadSize, maxLocalSpace);
                Dialogs.Show(
                    Localizer.Get("RealityCaptureDialog/EstimatedSizeExceedsLocalDiskSpace"),
                    Localizer.Get("Common/Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            return true;
        }
    }
}
