/*
 * Keeps the tree node for one 3D analysis. Its children are linked tracks, scans, clouds and
 * inspections, image collections, and the fixed registered points and lines subnodes. The metadata
 * constructor first runs the header constructor, which builds the subnodes and subscribes to
 * events. It then loads tracks, makes sure one is primary, and loads scans, clouds and images in
 * that order. Every change to Nodes or to the line collections goes through
 * NodesOnCollectionChanged, which wires primary-track events and recomputes the empty and
 * only-tracks/only-scans flags. Primary track changes drive cloud visibility, and the message bus
 * handler vetoes deleting scans this analysis uses until Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Export;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Shared;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.ShapeTracingLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D
{
  public sealed class Analysis3DNodeViewModel : TreeViewNodeViewModel, IAnalysis3D, IDisposable
  {
    private static readonly ILog Logger = LogManager.GetLogger("Analysis3DNodeViewModel");
    /// <summary>
    /// Backing fields for the derived flags. They are only set from NodesOnCollectionChanged.
    /// </summary>
    private bool _hasOnlyTracks;
    private bool _hasOnlyScans;
    private ICommand _exportScansCommand;
    private ICommand _uploadToRealityCaptureCommand;
    private ICommand _analysisRemoveSelfCommand;

    /// <summary>
    /// The two Add calls come before the Nodes subscription, so whatever they change in Nodes is
    /// not seen by the handler. The line collections reuse the same handler, so their changes also
    /// raise NodesCollectionChanged and refresh the flags.
    /// </summary>
    internal Analysis3DNodeViewModel(string header) : base(header)
    {
      LinesService.CopyLegacyObjects(header);
      RegisteredPointList = new RegisteredPointsNodeViewModel(header);
      RegisteredLinesList = new RegisteredLinesNodeViewModel(this);
      Add(RegisteredPointList);
      Add(RegisteredLinesList);

      RegisteredLinesList.OverheadLines.CollectionChanged += NodesOnCollectionChanged;
      RegisteredLinesList.ShapeTracingLines.CollectionChanged += NodesOnCollectionChanged;
      // Runs after both line collection handlers are attached, so any collection changes it causes
      // are observed.
      RegisteredLinesList.StartSynchronizingLines();

      PropertyChanged += OnPropertyChanged;
      Nodes.CollectionChanged += NodesOnCollectionChanged;
      MessageBus.PreviewScanDeleted += MessageBusOnPreviewScanDeleted;
    }

    /// <summary>
    /// The order matters. The primary track is settled before clouds are added, because
    /// AddNewCloudNode sets cloud visibility from PrimaryTrack. Scans are loaded before clouds, so
    /// the FromScan cloud removal in AddScan finds no clouds yet during loading.
    /// </summary>
    internal Analysis3DNodeViewModel(Analysis3DMetadataEntry entry, ScanNodeViewModel[] scans, CloudId[] clouds,
      InspectionId[] inspections) : this(entry.Name)
    {
      LoadTracksFromMetadata(entry);
      EnsurePrimaryTrack();
      LoadScansFromMetadata(entry, scans);
      LoadCloudsFromMetadata(entry, clouds, inspections);
      LoadImagesFromMetadata(entry);
    }

    private void LoadTracksFromMetadata(Analysis3DMetadataEntry entry)
    {
      if (entry.LinkedTracks == null) return;
      var name = entry.Name;
      foreach (var trackEntry in entry.LinkedTracks)
      {
        //track loaded on creation
        var linkedTrack = new LinkedTrackNodeViewModel(name, trackEntry.Name) {IsPrimaryTrack = trackEntry.IsPrimary};
        // AddTrack silently drops a track whose header repeats an earlier one, ignoring case.
        AddTrack(linkedTrack);

        // The returned task is discarded, so the constructor doesn't wait for the measurement
        // update.
        _ = Task.Run(() => RegisteredPointList.UpdateMeasurementsForTrackAsync(linkedTrack));
      }
    }

    private void LoadScansFromMetadata(Analysis3DMetadataEntry entry, ScanNodeViewModel[] scans)
    {
      if (entry.LinkedScans == null) return;
      var name = entry.Name;

      foreach (var scanId in entry.LinkedScans)
      {
        // Scans are matched by ScanId. Ids with no matching entry in scans are skipped without any
        // message.
        var scan = scans.FirstOrDefault(f => f.ScanId == scanId);
        if (scan != null)
        {
          var vm = new LinkedScanNodeViewModel(name, scan);
          AddScan(vm);
        }
      }
    }

    private void LoadCloudsFromMetadata(Analysis3DMetadataEntry entry, CloudId[] clouds, InspectionId[] inspections)
    {
      // Returns null when no collision entry can be loaded for this analysis and id. Callers pass
      // that null straight on as the node's collision metadata.
      Analysis3DCollisionMetadataEntry LoadCollisions(GedoScan2Project project, string analysisName, Guid id)
      {
        if (!Analysis3DCollisionMetadataEntry.TryLoad(project.ObjectDirectory, analysisName, id,
              out var collisionEntry))
        {
          return null;
        }
        return collisionEntry;
      }

      var project = GedoScan2Project.Current;
      // Nothing is loaded without a current project, because collision entries are read from its
      // object directory.
      if (entry.Clouds == null || project == null) return;

      foreach (var cloudEntry in entry.Clouds)
      {
        //cloud loaded
        var cloudId = clouds.FirstOrDefault(f => f.Id == cloudEntry.DatabaseId);
        if (cloudId != null)
        {
          var collisionEntry = LoadCollisions(project, Header, cloudId.Id);
          AddCloudNode(cloudId, cloudEntry.Name, cloudEntry.Source, cloudEntry.RelatedTrackName, collisionEntry, cloudEntry.Color.ToMedia());
        }
        else
        {
          //cloud not loaded
          var inspectionId = inspections.FirstOrDefault(f => f.Id == cloudEntry.DatabaseId);
          if (inspectionId != null)
          {
            var collisionEntry = LoadCollisions(project, Header, inspectionId.Id);
            AddInspectionNode(inspectionId, cloudEntry.Name, cloudEntry.Source, cloudEntry.RelatedTrackName,
                  collisionEntry, cloudEntry.Color.ToMedia(), cloudEntry.UseDynamicColorPalette);
          }
        }
      }
    }

    private void LoadImagesFromMetadata(Analysis3DMetadataEntry entry)
    {
      var imageNodes = ProjectExplorerTool.Instance?.ImagesRootNode?.Nodes;
      if (imageNodes == null || entry.LinkedImageCollections == null)
        return;
      // Names are matched exactly against the images root. Unmatched names are filtered out, and
      // AddImages wraps each match in a new node.
      var images = entry.LinkedImageCollections.Select(name => 
        imageNodes.FirstOrDefault(f => f.Name == name))
        .Where(node => node != null);

      foreach (var image in images)
        AddImages(image);
    }

    /// <summary>
    /// Works on a snapshot of LinkedTracks. Example: tracks A and B with no primary makes A
    /// primary. If any track is already primary, or there are none, nothing changes.
    /// </summary>
    internal void EnsurePrimaryTrack()
    {
      var tracks = LinkedTracks.ToArray();
      if (tracks.Length == 0 || tracks.Any(a => a.IsPrimaryTrack)) return;
      tracks[0].IsPrimaryTrack = true;
    }

    #region Model Properties

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes. The same holds for the two
    /// flags below.
    /// </summary>
    public bool IsEmpty
    {
      get => _isEmpty;
      private set
      {
        if (_isEmpty != value)
        {
          _isEmpty = value;
          OnPropertyChanged(nameof(IsEmpty));
        }
      }
    }

    public bool HasOnlyTracks
    {
      get => _hasOnlyTracks;
      private set
      {
        if (_hasOnlyTracks != value)
        {
          _hasOnlyTracks = value;
          OnPropertyChanged(nameof(HasOnlyTracks));
        }
      }
    }

    public bool HasOnlyScans
    {
      get => _hasOnlyScans;
      private set
      {
        if (_hasOnlyScans != value)
        {
          _hasOnlyScans = value;
          OnPropertyChanged(nameof(HasOnlyScans));
        }
      }
    }

    /// <summary>
    /// Starts true, so a new node reports empty before any child change has been handled.
    /// </summary>
    private bool _isEmpty = true;

    /// <summary>
    /// Re-raised with the original sender, which may be Nodes or one of the line collections.
    /// </summary>
    public event EventHandler<NotifyCollectionChangedEventArgs> NodesCollectionChanged;

    internal RegisteredPointsNodeViewModel RegisteredPointList { get; }

    internal RegisteredLinesNodeViewModel RegisteredLinesList { get; }

    /// <summary>
    /// These views filter Nodes again on every enumeration and are not cached.
    /// </summary>
    internal IEnumerable<ImageCollectionNodeViewModel> LinkedImages => Nodes.OfType<ImageCollectionNodeViewModel>();

    internal IEnumerable<LinkedTrackNodeViewModel> LinkedTracks => Nodes.OfType<LinkedTrackNodeViewModel>();

    internal IEnumerable<LinkedScanNodeViewModel> LinkedScans => Nodes.OfType<LinkedScanNodeViewModel>();

    internal IEnumerable<CloudNodeViewModel> Clouds => Nodes.OfType<CloudNodeViewModel>();

    #endregion

    #region Node management

    public void AddScan(LinkedScanNodeViewModel linkedScan)
    {
      if (linkedScan == null)
        return;

      //check for duplicate scan
      if (LinkedScans.Any(a => string.Equals(a.Header, linkedScan.Header, StringComparison.CurrentCultureIgnoreCase) && 
                               string.Equals(a.Measurement, linkedScan.Measurement, StringComparison.CurrentCultureIgnoreCase)))
        return;

      //delete scan cloud node;
      var currentCloudVm = Clouds.FirstOrDefault(f => 
        f.Source == Analysis3DCloudSource.FromScan && f.RelatedScanIds.Contains(linkedScan.ScanId));

      if (currentCloudVm != null)
      {
        currentCloudVm.IsDisplayed = false;
        currentCloudVm.DeleteSelf();
      }

      Nodes.Add(linkedScan);
    }

    public void AddTrack(LinkedTrackNodeViewModel linkedTrack)
    {
      if (linkedTrack == null)
        return;

      //check for duplicate track
      if (LinkedTracks.Any(a => string.Equals(a.Header, linkedTrack.Header, StringComparison.CurrentCultureIgnoreCase)))
        return;

      Nodes.Add(linkedTrack);
    }

    /// <summary>
    /// Detaches the handlers the constructor attached to other objects' events, so a disposed node
    /// no longer vetoes scan deletions.
    /// </summary>
    public void Dispose()
    {
      MessageBus.PreviewScanDeleted -= MessageBusOnPreviewScanDeleted;
      RegisteredPointList.Dispose();
      RegisteredLinesList.OverheadLines.CollectionChanged -= NodesOnCollectionChanged;
      RegisteredLinesList.ShapeTracingLines.CollectionChanged -= NodesOnCollectionChanged;
      Nodes.CollectionChanged -= NodesOnCollectionChanged;
      RegisteredLinesList?.Dispose();
    }

    #endregion

    #region Menu Actions and Commands

    /// <summary>
    /// Each command is created on first access and then cached.
    /// </summary>
    public ICommand ExportScansCommand => _exportScansCommand ?? (_exportScansCommand = new ExportScansCommand(this));

    public ICommand UploadToRealityCaptureCommand =>
      _uploadToRealityCaptureCommand ?? (_uploadToRealityCaptureCommand = new UploadToRealityCaptureCommand(this));

    public ICommand RemoveSelfCommand => _analysisRemoveSelfCommand ?? (_analysisRemoveSelfCommand = new AnalysisRemoveSelfCommand(this));

    #endregion

    #region IAnalysis3D

    /// <summary>
    /// Null when no linked track is flagged primary.
    /// </summary>
    public ILinkedTrack PrimaryTrack => LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack);
    IEnumerable<ILinkedScan> IAnalysis3D.LinkedScans => LinkedScans;
    IEnumerable<ILinkedTrack> IAnalysis3D.LinkedTracks => LinkedTracks;
    IEnumerable<IAnalysis3DCloud> IAnalysis3D.Clouds => Clouds;
    IRegisteredPointList IAnalysis3D.RegisteredPointList => RegisteredPointList;
    public IEnumerable<IOverheadLine> OverheadLines => RegisteredLinesList.OverheadLines;
    public IEnumerable<IShapeTracingLine> ShapeTracingLines => RegisteredLinesList.ShapeTracingLines;
    public IEnumerable<IImageCollection> ImageCollections => Nodes.OfType<IImageCollection>();

    #endregion

    #region Nodes

    #region Cloud

    /// <summary>
    /// Convenience overload with the color before the optional track name. It forwards with no
    /// collision metadata.
    /// </summary>
    public void AddCloudNode(CloudId cloudId, string name, Analysis3DCloudSource source, Color color, string trackName = null) =>
      AddCloudNode(cloudId, name, source, trackName, null, color);

    public void AddCloudNode(CloudId cloudId, string name, Analysis3DCloudSource source, string trackName,
      Analysis3DCollisionMetadataEntry collisionMetadata, Color color)
    {
      // Header is passed as the owning analysis name.
      var vm = new CloudNodeViewModel(Header, name, source, trackName, collisionMetadata, color, cloudId);
      AddNewCloudNode(vm, PrimaryTrack);
    }

    public void AddInspectionNode(InspectionId inspectionId, string name, Analysis3DCloudSource source, string trackName,
      Analysis3DCollisionMetadataEntry collisionMetadata, Color color, bool useDynamicColorPalette)
    {
      var vm = new CloudNodeViewModel(Header, name, source, trackName, collisionMetadata, color, inspectionId, useDynamicColorPalette);
      AddNewCloudNode(vm, PrimaryTrack);
    }

    /// <summary>
    /// Matched by ScanId only. A displayed scan is hidden before removal, and clouds related to the
    /// scan are left alone.
    /// </summary>
    public void RemoveScanNode(ILinkedScan scan)
    {
      var linkedScanNodeViewModel = LinkedScans.FirstOrDefault(f => f.ScanId == scan.ScanId);
      if (linkedScanNodeViewModel == null)
        return;
      Logger.DebugFormat("{0}: RemoveScan({1})", Header, linkedScanNodeViewModel.Header);
      if (linkedScanNodeViewModel.IsDisplayed)
        linkedScanNodeViewModel.IsDisplayed = false;
      Nodes.Remove(linkedScanNodeViewModel);
    }

    public void RemoveCloudNode(IAnalysis3DCloud cloud)
    {
      // Matched by CloudId. The node is hidden first if displayed, then removed from Nodes.
      var cloudNodeViewModel = Clouds.FirstOrDefault(f => f.CloudId == cloud.CloudId);
      if (cloudNodeViewModel == null) return;
      Logger.DebugFormat("{0}: RemoveCloud({1})", Header, cloudNodeViewModel.Header);
      if (cloudNodeViewModel.IsDisplayed)
        cloudNodeViewModel.IsDisplayed = false;
      Nodes.Remove(cloudNodeViewModel);
    }

    /// <summary>
    /// The node is added hidden. Visibility is then decided from the primary track's name, or from
    /// null when there is no primary track.
    /// </summary>
    private void AddNewCloudNode(CloudNodeViewModel vm, ILinkedTrack primaryTrack)
    {
      vm.IsDisplayed = false;
      Nodes.Add(vm);
      vm.UpdateVisibilityForTrack(primaryTrack?.Name);
    }

    #endregion

    #region Images

    public void AddImages(ImageCollectionNodeViewModel imagesNode)
    {
      // Collections are unique by Name. The added node is a new wrapper built from the given node
      // with this analysis passed in.
      if (imagesNode == null || LinkedImages.Any(a => a.Name == imagesNode.Name))
        return;

      var vm = new ImageCollectionNodeViewModel(imagesNode, this);
      Nodes.Add(vm);
    }

    #endregion

    #endregion

    /// <summary>
    /// Synchronizes the analysis root before saving. Each step is skipped when its target is null.
    /// </summary>
    public void SynchronizeMetadataAndSaveProject()
    {
      ProjectExplorerTool.Instance?.Analysis3DRootNode?.Synchronize();
      GedoScan2Project.Current?.Save();
    }

    /// <summary>
    /// Only IsSelected changes are handled. Selecting expands this node and deselects and collapses
    /// every sibling with a different header.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName != nameof(IsSelected))
        return;

      if (IsSelected)
      {
        IsExpanded = true;
        //deselect other analysis
        var rootAnalysisNodeViewModel = ProjectExplorerTool.Instance?.Analysis3DRootNode;
        if (rootAnalysisNodeViewModel == null)
          return;

        foreach (var analysis3DNodeViewModel in rootAnalysisNodeViewModel.Nodes
                   .Where(w => w.Header != Header))
        {
          analysis3DNodeViewModel.IsSelected = false;
          analysis3DNodeViewModel.IsExpanded = false;
        }
      }

      //remove empty tracks => after corresponding cloud has been deleted
      foreach (var trackNodeViewModel in LinkedTracks.Where(w => w.Track == null).ToArray())
        Remove(trackNodeViewModel);
    }

    /// <summary>
    /// Reset is rejected because it carries no OldItems, so track handlers could not be detached. A
    /// Clear on Nodes therefore throws.
    /// </summary>
    private void NodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      if (args.Action == NotifyCollectionChangedAction.Reset)
        throw new InvalidOperationException("olditems = null? " + args.OldItems);

      if (args.OldItems != null)
      {
        // Handlers follow membership: removed tracks are unhooked and added tracks are hooked, so
        // only current children can change the primary track.
        foreach (var linkedTrackNodeViewModel in args.OldItems.OfType<LinkedTrackNodeViewModel>())
          linkedTrackNodeViewModel.IsPrimaryTrackChanged -= LinkedTrackIsPrimaryChanged;
      }

      if (args.NewItems != null)
      {
        foreach (var linkedTrackNodeViewModel in args.NewItems.OfType<LinkedTrackNodeViewModel>())
          linkedTrackNodeViewModel.IsPrimaryTrackChanged += LinkedTrackIsPrimaryChanged;
      }

      NodesCollectionChanged?.Invoke(sender, args);

      // Example: one track and one cloud make all three flags false. A track alone sets
      // HasOnlyTracks, and a scan alone sets HasOnlyScans.
      var hasLinkedTracks = LinkedTracks.Any();
      var hasScansOrClouds = LinkedScans.Any() || Clouds.Any();

      IsEmpty = !hasScansOrClouds && !hasLinkedTracks;
      HasOnlyScans = hasScansOrClouds && !hasLinkedTracks;
      HasOnlyTracks = hasLinkedTracks && !hasScansOrClouds;
    }

    /// <summary>
    /// When a track becomes primary, every other primary track is cleared. Each one's handler is
    /// detached while clearing, so the change does not re-enter this method.
    /// </summary>
    private void LinkedTrackIsPrimaryChanged(object sender, PrimaryTrackChangedEventArgs args)
    {
      var track = args.PrimaryTrack;

      if (track.IsPrimaryTrack)
      {
        Logger.InfoFormat("'{0}' Primary track has changed to '{1}'", Header, track.Name);
        //if other primary track then clear it
        foreach (var trackNodeViewModel in LinkedTracks
                   .Where(w => w.IsPrimaryTrack && w.Name != track.Name))
        {
          trackNodeViewModel.IsPrimaryTrackChanged -= LinkedTrackIsPrimaryChanged;
          trackNodeViewModel.IsPrimaryTrack = false;
          trackNodeViewModel.IsPrimaryTrackChanged += LinkedTrackIsPrimaryChanged;
        }
      }

      // Raised on every change, including when a track stops being primary.
      TrackMessageBus.RaisePrimaryTrackChanged(track);

      //update visibility when primary track changes
      if (track.IsPrimaryTrack)
      {
        foreach (var cloudNodeViewModel in Clouds)
          cloudNodeViewModel.UpdateVisibilityForTrack(track.Name);
      }

      //make main cloud node visible
      if (PrimaryTrack == null)
      {
        foreach (var cloudNodeViewModel in Clouds)
          cloudNodeViewModel.UpdateVisibilityForTrack(null);
      }
    }

    /// <summary>
    /// Both checks may set Cancel, and neither sets it back to false. A cancel from another
    /// subscriber is therefore kept.
    /// </summary>
    private void MessageBusOnPreviewScanDeleted(object sender, PreviewScanDeletedEventArgs args)
    {
      var targetId = args.Scan.ScanId;

      //cannot remove scans which are linked to 3D analysis
      if (LinkedScans.Any(a => a.ScanId == targetId))
      {
        Logger.InfoFormat("'{0}' is using scan '{1}' (ID {2}) directly", Header, args.Scan.Name, targetId);
        args.Cancel = true;
      }

      // A scan also counts as in use when any cloud lists it among its related scan ids, even if
      // the scan is not linked directly.
      if (Clouds.Any(a => a.RelatedScanIds.Contains(targetId)))
      {
        Logger.InfoFormat("'{0}' is using scan '{1}' (ID {2}) indirectly via cloud", Header, args.Scan.Name, targetId);
        args.Cancel = true;
      }
    }
  }
}
