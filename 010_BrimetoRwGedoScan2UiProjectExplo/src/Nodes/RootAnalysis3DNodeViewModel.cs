/*
 * Root tree node that holds one child node per 3D analysis and keeps the loaded project's analysis
 * metadata in step with the tree. OnProjectLoaded builds the children from that metadata and only
 * then turns synchronization on. From then on, every change to the root collection, to any
 * analysis's child collection, or to the primary track rewrites the metadata through Synchronize.
 * OnProjectClosing writes a last snapshot, turns synchronization off and drops the project before
 * disposing and clearing the nodes. The node also answers AddTrackToAnalysisRequest by loading the
 * named track and linking it to the analysis whose header matches.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using SharpGL.SceneGraph;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Color = System.Drawing.Color;
using CloudId = Brimeto.Sde.CloudId;
using InspectionId = Brimeto.Sde.InspectionId;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <remarks>
    /// We only make the root node a singleton as this is the only one who needs it to register the request handler.
    /// </remarks>
    public sealed class RootAnalysis3DNodeViewModel : TreeViewNodeViewModel<Analysis3DNodeViewModel>,
        IRequestHandler<AddTrackToAnalysisRequest, ILinkedTrack>
    {
        private static readonly ILog Logger = LogManager.GetLogger("RootAnalysis3DNodeViewModel");

        /// <summary>
        /// The project whose Analysis3DMetadata is rewritten. It is null while no project is
        /// loaded, which makes Synchronize do nothing.
        /// </summary>
        private IO.Project.GedoScan2Project _project;

        /// <summary>
        /// Gates Synchronize. It is false until OnProjectLoaded has added all analyses, and false
        /// again from OnProjectClosing on.
        /// </summary>
        private bool _synchronize;

        public RootAnalysis3DNodeViewModel()
            : base(nameof(RootAnalysis3DNodeViewModel))
        {
            CanBeSelected = false;
            IsExpanded = true;

            _synchronize = false;

            Mediator.RegisterRootAnalysis3DNode(this);

            Nodes.CollectionChanged += RootNodesOnCollectionChanged;
            TrackMessageBus.PrimaryTrackChanged += MessageBusOnDataTreePrimaryTrackChanged;
        }

        public void OnProjectClosing()
        {
            // Saves the tree one last time while synchronization is still on. Clearing the flag
            // and the project next keeps the following dispose and Clear from rewriting the
            // metadata.
            Synchronize();
            _synchronize = false;

            _project = null;
            
            foreach (var node in Nodes)
            {
                // Clear all analysis
                node.Dispose();
            }

            Clear();
        }

        public void OnProjectLoaded(ProjectChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            _project = e.Project;

            // Every scan of every measurement node, plus the project's cloud and inspection id
            // lists, is handed to each analysis node.
            var scans = ProjectExplorerTool.Instance.MeasurementsRootNode.GetMeasurementNodes()
                .SelectMany(measurment => measurment.Scans, (_, scan) => scan)
                .ToArray();

            var cloudIdCandidates = _project.Database.GetCloudIdList().ToArray();
            var inspectionIdCandidates = _project.Database.GetInspectionCloudIdList().ToArray();

            // Synchronization stays off during this loop, so any collection change raised by Add
            // cannot make Synchronize clear the Analysis3DMetadata list that is being enumerated.
            foreach (var data in _project.Analysis3DMetadata)
            {
                Add(new Analysis3DNodeViewModel(data, scans, cloudIdCandidates, inspectionIdCandidates));
            }

            _synchronize = true;
        }

        public ICommand CreateNewAnalysisCommand => new CreateNewAnalysisCommand(this);

        async Task<ILinkedTrack> IRequestHandler<AddTrackToAnalysisRequest, ILinkedTrack>.HandleRequestAsync(
            AddTrackToAnalysisRequest request)
        {
            var targetHeader = request.TargetAnalysis3D?.Header;
            var name = request.TrackName;

            Logger.InfoFormat("AddTrackToAnalysisRequested - {0} <- {1}", targetHeader, name);

            // The target is matched by header, and the first match wins. A missing
            // TargetAnalysis3D gives a null header, which matches only a node with a null header;
            // no match throws InvalidOperationException.
            var activeAnalysis = Nodes.FirstOrDefault(f => f.Header == targetHeader);
            if (activeAnalysis == null)
            {
                Logger.Error("AddTrackToAnalysisRequested - Active analysis not found (was deselected?)");
                throw new InvalidOperationException($"Analysis '{targetHeader}' not found");
            }


            var newLink = new LinkedTrackNodeViewModel(activeAnalysis.Header, request.TrackName);




            // The track must finish loading within 60 seconds. A null result means it did not, and
            // the link is then never added to the analysis.
            var estimatedLoadingTime = TimeSpan.FromSeconds(60);
            Logger.Info($"AddTrackToAnalysisRequested - await track loading (timeout {estimatedLoadingTime.TotalSeconds}s)...");
            var t = await newLink.GetTrackAsync(estimatedLoadingTime);
            if (t == null)
            {
                throw new InvalidOperationException($"Failed to load track '{request.TrackName}' after {estimatedLoadingTime.TotalSeconds} seconds");
            }

            Logger.InfoFormat("AddTrackToAnalysisRequested - track loaded, adding to analysis...");
            activeAnalysis.AddTrack(newLink);

            // The primary flag is set only after the link is part of the analysis, and only when
            // the request asks for it.
            if (request.SelectAsPrimaryTrack)
            {
                // Select this as the primary track
                newLink.IsPrimaryTrack = true;
            }

            return newLink;
        }

        private void RootNodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Runs for every change, including those made during loading, but returns early until
            // synchronization is on.
            Synchronize();
            // Make sure nobody listens anymore and let the object finalize itself.
            foreach (var e in args.OldItems ?? Array.Empty<object>())
            {
                // Each removed analysis is unhooked and disposed. OldItems and NewItems can be
                // null, for instance on a reset, and the empty-array fallbacks turn that into a
                // no-op.
                var a = (Analysis3DNodeViewModel) e;
                a.Nodes.CollectionChanged -= AnalysisChildNodesOnCollectionChanged;
                a.Dispose();
            }

            // Each added analysis is watched, so changes to its child nodes also trigger
            // Synchronize.
            foreach (var e in args.NewItems ?? Array.Empty<object>())
            {
                ((Analysis3DNodeViewModel) e).Nodes.CollectionChanged += AnalysisChildNodesOnCollectionChanged;
            }
        }

        private void AnalysisChildNodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Synchronize();
        }

        private void MessageBusOnDataTreePrimaryTrackChanged(object sender, PrimaryTrackChangedEventArgs args)
        {
            Synchronize();
        }

        /// <summary>
        /// Replaces the whole Analysis3DMetadata list with one entry per analysis, in tree order.
        /// Each entry is built from the analysis's linked tracks (name and primary flag), linked
        /// scan ids, clouds and linked image names.
        /// </summary>
        internal void Synchronize()
        {
            var project = _project;
            if (project == null || !_synchronize)
            {
                return;
            }

            Logger.Debug("Synchronize Analysis3D Metadata with current Tree");

            var metadataEntries = project.Analysis3DMetadata;
            metadataEntries.Clear();
            foreach (var analysis in Nodes)
            {
                var analysisName = analysis.Header;


                var linkedTrackNodes  = analysis.LinkedTracks.Select(s =>
                    new IO.Project.Analysis.Analysis3DLinkedTrackEntry(s.Name, s.IsPrimaryTrack)).ToList();
                var linkedScans = analysis.LinkedScans.Select(s => s.ScanId).ToList();
                var clouds = analysis.Clouds.Select(CloudNodeToDataContract).ToList();
                var linkedImages = analysis.LinkedImages.Select(s => s.Name).ToList();

                // An analysis without images stores null instead of an empty list. For example, an
                // analysis with two tracks and no images gets an entry with two track entries and
                // null images.
                if (linkedImages.Count == 0)
                {
                    linkedImages = null;
                }

                metadataEntries.Add(new IO.Project.Analysis.Analysis3DMetadataEntry(analysisName, linkedTrackNodes, linkedScans, clouds, linkedImages));
            }
        }

        /// <summary>
        /// Maps a cloud node to its project entry, converting the node's color with ToDrawing.
        /// </summary>
        private static IO.Project.Analysis.Analysis3DCloudEntry CloudNodeToDataContract(CloudNodeViewModel s)
        {
            return new IO.Project.Analysis.Analysis3DCloudEntry(s.Name, s.Source, s.CloudId, s.Color.ToDrawing(), s.RelatedTrackName, s.UseDynamicColorPalette);
        }
    }
}
