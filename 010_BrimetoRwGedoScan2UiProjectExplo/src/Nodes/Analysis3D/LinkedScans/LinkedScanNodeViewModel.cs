/*
 * Tree node for a scan linked to a 3D analysis. Its id, point count, measurement metadata and scan
 * geometry are fixed at construction. Visibility changes are logged and announced on the message
 * bus. The toggle routine flips this scan together with every other selected scan and cloud of the
 * same analysis, and it accepts either a scan or a cloud node as sender. Removal and export are
 * handed to command objects bound to this node.
 */
using System;
using System.Linq;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.Preprocessing;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Shared;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans
{
    public class LinkedScanNodeViewModel : TreeViewItemViewModel, ILinkedScan
    {
        #region private fields
        private static readonly ILog Logger = LogManager.GetLogger(nameof(LinkedScanNodeViewModel));

        private bool _isDisplayed = true;

        private ICommand _toggleVisibilityCommand;
        private ICommand _removeLinkedScansCommand;
        private ExportScansCommand _exportScansCommand;
        #endregion private fields

        #region constructor

        internal LinkedScanNodeViewModel(string analysis3DHeader,
                                         Guid scanId,
                                         string name,
                                         long pointCount,
                                         MeasurementMetadata measurementMeta,
                                         ScanGeometryViewModel scanGeometry) : base(name)
        {
            CanBeSelected = true;
            Analysis3DHeader = analysis3DHeader;
            ScanId = scanId;
            PointCount = pointCount;
            MeasurementMetadata = measurementMeta;
            ScanGeometry = scanGeometry;
        }

        /// <summary>Links a measurement's scan into the analysis.</summary>
        internal LinkedScanNodeViewModel(string analysis3DHeader, ScanNodeViewModel scan)
            : this(analysis3DHeader, scan.ScanId, scan.Header, scan.PointCount, scan.MeasurementMetadata, scan.ScanGeometry)
        {
        }
        #endregion constructor

        #region Properties

        public string Analysis3DHeader { get; }

        public string Name => Header;

        /// <summary>
        /// Decoded from the header text on every read, not stored.
        /// </summary>
        public int DeviceId => ScansMetadata.DecodeDeviceId(Header);

        public Guid ScanId { get; }

        public long PointCount { get; }

        public MeasurementMetadata MeasurementMetadata { get; }

        public ScanGeometryViewModel ScanGeometry { get; }

        public string Measurement => MeasurementMetadata.Name;

        /// <summary>
        /// Looked up on every access rather than stored.
        /// </summary>
        public IAnalysis3D Parent => TreeViewNodeService.GetParent(this);

        public bool IsDisplayed
        {
            get => _isDisplayed;
            set
            {
                // When the value is unchanged, there is no log entry, no notification and no bus
                // message.
                if (_isDisplayed == value)
                {
                    return;
                }

                // The {0,5} format pads the boolean to five characters, so True and False lines
                // align.
                Logger.DebugFormat("Visible = {0,5} for '{1}'", value, Header);
                _isDisplayed = value;

                OnPropertyChanged(nameof(IsDisplayed));

                MessageBus.RaiseScanDataVisibilityChanged(this);
            }
        }

        #endregion Properties

        #region Commands

        #region ToggleVisibilityCommand

        public ICommand ToggleVisibilityCommand
            => _toggleVisibilityCommand ?? (_toggleVisibilityCommand = new DelegateCommand(ToggleVisibilityExecute, nameof(ToggleVisibilityCommand)));

        private void ToggleVisibilityExecute(object parameter)
        {
            ToggleVisibilityOfSelectedScansAndClouds(this, Parent);
        }

        /// <summary>
        /// T is used only in the exception message. The sender must be a cloud or scan node; any
        /// other type throws after the selections are collected, but before any visibility changes.
        /// </summary>
        internal static void ToggleVisibilityOfSelectedScansAndClouds<T>(T sender, IAnalysis3D analysis)
        {
            var scans = analysis.LinkedScans
                                .OfType<LinkedScanNodeViewModel>()
                                .Where(w => w.IsSelected && !ReferenceEquals(w, sender))
                                .ToList();

            var clouds = analysis.Clouds
                                 .OfType<CloudNodeViewModel>()
                                 .Where(w => w.IsSelected && !ReferenceEquals(w, sender))
                                 .ToList();

            switch (sender)
            {
                case CloudNodeViewModel cloud:
                    clouds.Add(cloud);
                    break;
                case LinkedScanNodeViewModel scan:
                    scans.Add(scan);
                    break;
                default:
                    throw new ArgumentException(typeof(T).Name);
            }

            // Logging only. For example, a scan sender plus one selected cloud gives 1 + 1 = 2,
            // which is logged.
            if (scans.Count + clouds.Count > 1)
            {
                Logger.DebugFormat("Multi-selection Visibility toggle for {0} scans and {1} clouds", scans.Count, clouds.Count);
            }

            // Each item flips its own state, so a mixed selection stays mixed rather than all
            // being set to one value.
            foreach (var scan in scans)
            {
                scan.IsDisplayed = !scan.IsDisplayed;
            }

            foreach (var cloud in clouds)
            {
                cloud.IsDisplayed = !cloud.IsDisplayed;
            }
        }
        #endregion ToggleVisibilityCommand

        #region RemoveLinkedScansCommand

        public ICommand RemoveLinkedScansCommand
            => _removeLinkedScansCommand ?? (_removeLinkedScansCommand = new RemoveLinkedScansFromAnalysisCommand(this));

        #endregion RemoveLinkedScansCommand

        #region ExportScansCommand

        public ICommand ExportScansCommand
            => _exportScansCommand ?? (_exportScansCommand = new ExportScansCommand(this));

        #endregion ExportScansCommand

        #endregion Commands
    }
}
