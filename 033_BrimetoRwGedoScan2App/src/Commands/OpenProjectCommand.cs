/*
 * Opens a GEDO Scan 2 project file, either from a path passed as the command parameter or from a
 * file dialog, and hands it to the main view model. The current project is closed first. Loading
 * runs under a wait cursor, and each kind of failure has its own handler: a held lock, a corrupted
 * database, or an initialisation error that ends the application. After a successful load the SDE
 * metadata is checked, and one reported inconsistency is repaired. Only then is the project
 * assigned to the view model and the ProjectLoaded message raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.IO.Exceptions;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Sde;
using Brimeto.Sde.Exceptions;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class OpenProjectCommand : AsyncCommandBase
    {
        private readonly MainViewModel _viewModel;

        public OpenProjectCommand(MainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        #region Overrides of CommandBase

        public override bool CanExecute(object parameter) => true;

        /// <summary>
        /// A string parameter is taken as the project path. Any other parameter, or none, opens a
        /// file dialog filtered to *.gs2.
        /// </summary>
        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            GedoScan2Project project;

            var path = parameter as string;
            if (path == null)
            {
                // The dialog writes the chosen file into path through the ref argument. Cancelling
                // leaves the current project open and untouched.
                if (!Dialogs.OpenFile("GEDO Scan 2 Office Project|*.gs2", ref path))
                {
                    return;
                }
            }
            else
            {
                // A passed-in path that does not exist is only logged. No dialog is shown and the
                // current project stays open.
                if (!File.Exists(path))
                {
                    Logger.ErrorFormat("File '{0}' not found", path);
                    return;
                }
            }

            // The current project is closed before the open is attempted, so after any failure
            // below no project is open.
            _viewModel.CloseCurrentProject();
            
            Logger.InfoFormat("Open Project '{0}'", path);
           
            // The finally block clears the wait cursor on success and on every catch branch,
            // including the shutdown path.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                project = GedoScan2Project.OpenExisting(path);
            }
            catch (LockAcquisitionException e)
            {
                HandleLockAcquisitionException(e);
                return;
            }
            catch (SdeDataBaseCorruptedException e)
            {
                HandleSdeDatabaseCorruption(e);
                return;
            }
            catch (SdeInitializationException e)
            {
                // The exception is passed on so the OpenGL check can report it, and the
                // application then exits with code -1.
                App.CheckForOpenGl(e);
                Application.Current.Shutdown(-1);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            
            // opengl error can not be checked during OpenExisting()
            App.CheckForOpenGl();

            
            // Repairs run before the project reaches the view model, so ProjectLoaded subscribers
            // only see the repaired metadata.
            ValidateSdeMetadata(project);

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _viewModel.Project = project;
                Logger.Info("Raise ProjectLoaded event...");
                // Awaiting the message keeps the wait cursor up until every asynchronous
                // subscriber has finished.
                await MessageBus.RaiseProjectLoadedAsync(new ProjectChangedEventArgs(project));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Shows the user and host names carried by the exception, so the user can see who holds
        /// the project lock.
        /// </summary>
        private void HandleLockAcquisitionException(LockAcquisitionException e)
        {
            Logger.Error("failed", e);

            var title = Localizer.Get("LockAcquisitionException/Title");
            Dialogs.Show(Localizer.Get("LockAcquisitionException/FormattedMessage", e.UserName, e.HostName), title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// On Yes, every file and subfolder in the folder that holds the database file is deleted.
        /// On No, nothing is touched. In both cases the project is not opened again here.
        /// </summary>
        private void HandleSdeDatabaseCorruption(SdeDataBaseCorruptedException e)
        {
            Logger.Error("failed", e);

            var title = Localizer.Get("SdeDataBaseCorruptedException/Title");
            if (Dialogs.Show(Localizer.Get("SdeDataBaseCorruptedException/Message"), title, MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
            {
                return;
            }

            var dbFile = new FileInfo(e.DbFileName);
            // If the database file named by the exception is gone, or has no parent folder, a
            // FileNotFoundException escapes to the caller and nothing is deleted.
            if (!dbFile.Exists || dbFile.Directory == null)
            {
                throw new FileNotFoundException(e.DbFileName);
            }
            
            var directory = dbFile.Directory;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (var subDirectory in directory.EnumerateDirectories())
                {
                    subDirectory.Delete(true);
                }

                foreach (var file in directory.EnumerateFiles())
                {
                    file.Delete();
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// project.ValidateSdeMetadata can throw only one exception per call, so each open repairs
        /// just the single kind of inconsistency it reports. Exceptions of other types are not
        /// caught here.
        /// </summary>
        private void ValidateSdeMetadata(GedoScan2Project project)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                project.ValidateSdeMetadata();
            }
            catch (ProjectHasMissingScanIdsException e)
            {
                // some scans were not imported
                Logger.Error(e.Message, e);
                // Scan ids in the metadata that have no imported scan are dropped from
                // SdeMetaDataDictionary, so they no longer appear.
                foreach (var analysisId in e.Ids)
                {
                    project.SdeMetaDataDictionary.Remove(analysisId);
                }
            }
            catch (ProjectHasMissingCloudIdsException e)
            {
                DeleteUnknownMetadata(project, e);
            }
            catch (ProjectHasUnknownScanIdsException e)
            {
                DeleteUnknownScans(project, e);
            }
            catch (ProjectHasUnknownCloudIdsException e)
            {
                DeleteUnknownCloudsAndInspections(project, e);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Removes every 3D analysis that references any listed cloud id. For example, with ids
        /// {2}, an analysis holding clouds 1 and 2 is removed, while one holding only cloud 3 is
        /// kept.
        /// </summary>
        private void DeleteUnknownMetadata(GedoScan2Project project, InconsistentProjectMetadataException e)
        {
            // some clouds were not imported
            Logger.Error("Project is missing clouds (will be deleted from project tree)", e);

            foreach (var cloudId in e.Ids)
            {
                project.Analysis3DMetadata.RemoveAll(analysis => analysis.Clouds.Any(a => a.DatabaseId == cloudId));
            }
        }

        private void DeleteUnknownScans(GedoScan2Project project, ProjectHasUnknownScanIdsException e)
        {
            // there are some scans in the SDE that were already removed from the project
            Logger.Error($"Project has {e.Ids.Count} unknown ScanIds (will be removed from SDE)", e);
            // Ids the database cannot resolve to a scan are skipped without error.
            foreach (var id in e.Ids)
            {
                Logger.Warn($"  get {id:N}");
                var scanId = project.Database.GetScan(id);
                if (scanId != null)
                {
                    Logger.Warn("  remove ScanId");
                    Database.RemoveId(scanId);
                }
            }

            // The count logged is the number of ids reported, which can be larger than the number
            // actually removed.
            Logger.Info($"{e.Ids.Count} unknown scans were removed");

            // The database is saved once, after all removals, rather than after each one.
            project.Database.Save(null, IntPtr.Zero);
            Logger.Info("Database saved");
        }

        private void DeleteUnknownCloudsAndInspections(GedoScan2Project project, ProjectHasUnknownCloudIdsException e)
        {
            // there are some clouds (or inspections) in the SDE that were already removed from the project
            Logger.Error($"Project has {e.Ids.Count} unknown clouds (will be removed from SDE)", e);
            // Each id is looked up first as a cloud and then as an inspection. The continue stops
            // at the first match, so an id is removed at most once, and an id matching neither is
            // ignored.
            foreach (var id in e.Ids)
            {
                Logger.Warn($"  get {id:N}");
                CloudId cloudId = project.Database.GetCloudId(id);
                if (cloudId != null)
                {
                    Logger.Warn("  remove CloudId");
                    Database.RemoveId(cloudId);
                    continue;
                }

                InspectionId inspectionId = project.Database.GetInspectionId(id);
                if (inspectionId != null)
                {
                    Logger.Warn("  remove InspectionId");
                    Database.RemoveId(inspectionId);
                    continue;
                }
            }

            Logger.Info($"{e.Ids.Count} unknown clouds were removed");

            project.Database.Save(null, IntPtr.Zero);
            Logger.Info("Database saved");
        }

        #endregion
    }
}
