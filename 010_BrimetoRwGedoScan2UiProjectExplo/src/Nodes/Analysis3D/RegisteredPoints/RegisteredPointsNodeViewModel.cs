/*
 * Keeps one analysis's registered points in an observable collection that is loaded from a file in
 * the analysis folder of the project's object directory. A copy of that file is kept under the
 * same path plus "bk". Loading falls back to that copy when the main file yields nothing, and
 * saving first copies the current file over it. Collection and item changes set an unsaved flag,
 * so WriteRegisteredPoints, which is also called on Dispose, writes only after a change.
 * Measurements tied to a track are refreshed when that track is reloaded.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Path = System.IO.Path;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Core.Track;
using System.Linq.Expressions;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredPoints
{
    /// <summary>
    /// Designer sample data: two points at the origin stamped with the current time, added on top
    /// of whatever the base constructor loaded for the header "parent".
    /// </summary>
    internal class DesignRegisteredPointsNodeData : RegisteredPointsNodeViewModel
    {
        public DesignRegisteredPointsNodeData() : base("parent")
        {
            RegisteredPoints.Add(new RegisteredPoint("1", new Point3D(), DateTime.Now));
            RegisteredPoints.Add(new RegisteredPoint("2", new Point3D(), DateTime.Now));
        }
    }

    public class RegisteredPointsNodeViewModel
        : TreeViewNodeViewModel, IRegisteredPointList, IDisposable
    {
        /// <summary>
        /// Loading runs before the collection handler is attached, so points read from disk do not
        /// mark the list as unsaved.
        /// </summary>
        public RegisteredPointsNodeViewModel(string analysis3DHeader)
            : base("Header not needed")
        {
            CanBeSelected = false;
            Analysis3DHeader = analysis3DHeader;
            RegisteredPoints = new ObservableCollection<RegisteredPoint>();
            LoadRegisteredPoints();
            RegisteredPoints.CollectionChanged += OnRegisteredPointsCollectionChanged;
            foreach (var point in RegisteredPoints)
            {
                point.PropertyChanged += OnRegisteredPointChanged;
            }
        }

        /// <summary>
        /// When the main file yields null, it is deleted and path plus "bk" is read, for example
        /// registeredpoints.rpbk. A warning is shown if the backup was used; if the backup also
        /// yields null, an error is shown and the collection stays empty. With the main file gone,
        /// the next save has nothing to copy and leaves that backup as it is.
        /// </summary>
        private void LoadRegisteredPoints()
        {
            var p = GetRegisteredPointsPath();
            var points = RegisteredPointsListJsonIo.ReadRegisteredPoints(p);
            if (points == null)
            {
                File.Delete(p);
                points = RegisteredPointsListJsonIo.ReadRegisteredPoints(p + "bk");
                if (points == null)
                {
                    Dialogs.Show(
                        Localizer.Get("FailedToLoadRegisteredPoints/MessageTotalFail"),
                        Localizer.Get("FailedToLoadRegisteredPoints/HeaderTotalFail"),
                        icon: MessageBoxImage.Error);
                    return;
                }
                Dialogs.Show(
                    Localizer.Get("FailedToLoadRegisteredPoints/MessageBackup"),
                    Localizer.Get("FailedToLoadRegisteredPoints/HeaderBackup"),
                    icon: MessageBoxImage.Warning);
            }
            foreach (var po in points)
            {
                RegisteredPoints.Add(new RegisteredPoint(po));
            }
        }

        public string Analysis3DHeader { get; }

        public IAnalysis3D Parent => TreeViewNodeService.GetParent(this);

        public ObservableCollection<RegisteredPoint> RegisteredPoints { get; }

        /// <summary>
        /// The flag is cleared before writing and set again on any exception, so a failed save is
        /// logged and retried on the next call.
        /// </summary>
        public void WriteRegisteredPoints()
        {
            if (!_hasUnsavedChanges)
                return;
            _hasUnsavedChanges = false;

            try
            {
                var p = GetRegisteredPointsPath();
                if (File.Exists(p))
                {
                    // The backup thus holds the previously saved state, which LoadRegisteredPoints
                    // falls back to.
                    File.Copy(p, p + "bk", true);
                }

                RegisteredPointsListJsonIo.WriteRegisteredPoints(
                    RegisteredPoints.Select(p => p.ToRegisteredPointData()),
                    p);
            }
            catch(Exception ex)
            {
                Logger.Error("failed to store registered points", ex);
                _hasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Creates the analysis folder on first use; RegisteredLinesNodeViewModel builds the same
        /// folder path from the analysis header for its line files.
        /// </summary>
        private string GetRegisteredPointsPath()
        {
            var dir = Path.Combine(GedoScan2Project.Current.ObjectDirectory, Analysis3DHeader);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return Path.Combine(dir, "registeredpoints.rp");
        }

        #region ShowRegisteredPointsCommand

        private DelegateCommand _showRegisteredPointsCommand;

        public ICommand ShowRegisteredPointsCommand
        {
            get
            {
                return _showRegisteredPointsCommand ?? (_showRegisteredPointsCommand = new DelegateCommand(
                           ShowRegisteredPointsExecute,
                           "ShowRegisteredPointsCommand"));
            }
        }

        private static void ShowRegisteredPointsExecute(object parameter)
        {
            Mediator.ShowTool(ShowAnalysis3DToolRequest.Tool.Analysis3DRegisteredPoints);
        }

        #region attempt to capture unsaved changes

        /// <summary>
        /// Set by collection and item changes and by a failed save; cleared only at the start of
        /// WriteRegisteredPoints.
        /// </summary>
        bool _hasUnsavedChanges;

        /// <summary>
        /// Added points get their change notifications hooked and removed ones unhooked, so later
        /// edits to a point also count as unsaved.
        /// </summary>
        private void OnRegisteredPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _hasUnsavedChanges = true;
            if (e.NewItems != null)
            {
                foreach(RegisteredPoint item in e.NewItems)
                {
                    item.PropertyChanged += OnRegisteredPointChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (RegisteredPoint item in e.OldItems)
                {
                    item.PropertyChanged -= OnRegisteredPointChanged;
                }
            }
        }

        private void OnRegisteredPointChanged(object sender, PropertyChangedEventArgs e)
        {
            _hasUnsavedChanges = true;
        }

        /// <summary>
        /// Points are saved only on explicit disposal; with disposing false nothing is written.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                WriteRegisteredPoints();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        /// <summary>
        /// Get new track and update all registered points that are related to that track.
        /// </summary>
        public async ValueTask UpdateMeasurementsForTrackAsync(LinkedTrackNodeViewModel linkedTrack)
        {
            if (linkedTrack == null) return;

            var trackName = linkedTrack.Name;
            // Only an exact name match counts: with points on tracks T1 and T2 and one without a
            // measurement, a linked track named T1 updates only the first.
            var relatedMeasurements = RegisteredPoints
                .Where(w => w.Measurement != null && w.Measurement.TrackName == trackName)
                .Select(s => s.Measurement)
                .ToArray();

            // Returns before requesting the track when no point refers to it.
            if (relatedMeasurements.Length == 0) return;

            var bsplineTrack = await linkedTrack.GetTrackAsync(TimeSpan.MaxValue);

            // The measurements were collected before the await, so points added meanwhile are not
            // updated.
            foreach (var meas in relatedMeasurements)
            {
                meas.OnOriginalTrackLoaded(bsplineTrack);
            }
        }
    }
}
