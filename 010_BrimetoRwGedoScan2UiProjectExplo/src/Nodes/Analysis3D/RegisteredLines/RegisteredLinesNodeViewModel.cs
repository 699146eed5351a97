/*
 * Builds the registered lines node of one analysis, whose children mirror the shape tracing line
 * files (*.sl) and overhead line files (*.ol) in the analysis folder of the project's object
 * directory. Each file collection creates one node per file through a factory that hands the node
 * this analysis. Nothing is watched until StartSynchronizingLines runs. From then on, every add or
 * remove in either collection is repeated on this node's children, and Dispose releases both
 * collections.
 */
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using System;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.ShapeTracingLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines;
using System.IO;
using System.Collections.Specialized;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredLines
{
    public class RegisteredLinesNodeViewModel : TreeViewNodeViewModel, IRegisteredLinesList, IDisposable
    {
        private CommandBase _showRegisteredLinesCommand;

        public ObservableFileCollection<ShapeTracingLineNodeViewModel> ShapeTracingLines { get; }

        public ObservableFileCollection<OverheadLineNodeViewModel> OverheadLines { get; }

        /// <summary>
        /// Creates the folder if it is missing, so both file collections have a directory to scan
        /// and watch.
        /// </summary>
        public RegisteredLinesNodeViewModel(IAnalysis3D analysis3D)
            : base("header not used")
        {
            Parent = analysis3D;
            var folder = Path.Combine(GedoScan2Project.Current.ObjectDirectory, Parent.Header);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            ShapeTracingLines = new ObservableFileCollection<ShapeTracingLineNodeViewModel>(
                folder, $"*{ShapeTracingLineNodeViewModel.DefaultFileExtension}", ShapeTracingNodeFactory);
            OverheadLines = new ObservableFileCollection<OverheadLineNodeViewModel>(
                folder, "*.ol", OverheadLineNodeFactory);
        }

        /// <summary>
        /// The handlers are attached before each initial sync so that nodes added by the sync also
        /// become children; each call attaches them once more.
        /// </summary>
        public void StartSynchronizingLines()
        {
            ShapeTracingLines.CollectionChanged += OnShapeTracingLineCollectionChanged;
            ShapeTracingLines.SyncWithExistingFilesAndStartWatching();

            OverheadLines.CollectionChanged += OnOverheadLineCollectionChanged;
            OverheadLines.SyncWithExistingFilesAndStartWatching();
        }

        private ShapeTracingLineNodeViewModel ShapeTracingNodeFactory(string fileName, string fullPath) 
            => new ShapeTracingLineNodeViewModel(fileName, fullPath, Parent);

        private OverheadLineNodeViewModel OverheadLineNodeFactory(string fileName, string fullPath)
            => new OverheadLineNodeViewModel(fileName, fullPath, Parent);

        public string Analysis3DHeader => Parent.Header;

        public IAnalysis3D Parent { get; }

        #region ShowRegisteredLinesCommand

        public CommandBase ShowRegisteredLinesCommand
        {
            get
            {
                return _showRegisteredLinesCommand ?? (_showRegisteredLinesCommand = new DelegateCommand(
                           ShowRegisteredLinesExecute,
                           "ShowRegisteredLinesCommand"));
            }
        }

        /// <summary>
        /// Only deselects this node.
        /// </summary>
        private void ShowRegisteredLinesExecute(object parameter)
        {
            IsSelected = false;
        }

        #endregion

        /// <summary>
        /// Removals are applied before additions, so a replaced entry swaps its old node for the
        /// new one.
        /// </summary>
        private void OnShapeTracingLineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ShapeTracingLineNodeViewModel item in e.OldItems)
                {
                    Remove(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (ShapeTracingLineNodeViewModel item in e.NewItems)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Same mirroring as for shape tracing lines, applied to overhead line nodes.
        /// </summary>
        private void OnOverheadLineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (OverheadLineNodeViewModel item in e.OldItems)
                {
                    Remove(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (OverheadLineNodeViewModel item in e.NewItems)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Releases both file collections; the line nodes they created are not disposed here.
        /// </summary>
        public void Dispose()
        {
            ShapeTracingLines?.Dispose();
            OverheadLines?.Dispose();
        }
    }
}
