/*
 * Root node listing the calibrations found in the project's calibration directory, with one child
 * per subdirectory that CalibrationNodeViewModel.TryLoad accepts. It starts collapsed, and its
 * visibility follows the child count, so it shows only while at least one calibration is loaded.
 * Loading a null project clears the nodes just as closing does.
 */
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Handles a collection of imported calibrations.
    /// </summary>
    public class RootCalibrationsNodeViewModel : TreeViewNodeViewModel<CalibrationNodeViewModel>
    {
        private CommandBase _importCalibrationCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="RootCalibrationsNodeViewModel" /> class.
        /// </summary>
        public RootCalibrationsNodeViewModel()
            : base(nameof(RootCalibrationsNodeViewModel))
        {
            CanBeSelected = false;
            IsExpanded = true;

            Visibility = Visibility.Collapsed;

            Nodes.CollectionChanged += NodesOnCollectionChanged;
        }

        /// <summary>
        /// Gets the import calibration command.
        /// </summary>
        /// <value>The import calibration command.</value>
        public CommandBase ImportCalibrationCommand => _importCalibrationCommand ??
                                                       (_importCalibrationCommand = new ImportCalibrationCommand());

        public void OnProjectLoaded(ProjectChangedEventArgs args)
        {
            var project = args.Project;
            if (project == null)
            {
                OnProjectClosing();
                return;
            }

            var calibrationsDirectory = new DirectoryInfo(project.CalibrationDirectory);

            // Subdirectories that TryLoad rejects are skipped without error, and only direct
            // subdirectories are checked.
            foreach (var subDirectory in calibrationsDirectory.EnumerateDirectories())
            {
                if (CalibrationNodeViewModel.TryLoad(subDirectory, out var viewModel))
                {
                    Nodes.Add(viewModel);
                }
            }
        }

        /// <summary>
        /// Clearing the nodes also raises the collection change that collapses this node again.
        /// </summary>
        public void OnProjectClosing()
        {
            Nodes.Clear();
        }

        private void NodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For example, adding the first calibration makes the count 1 and the node visible;
            // removing the last one makes the count 0 and the node collapsed again.
            Visibility = Nodes.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
