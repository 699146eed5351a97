/*
 * Shows the camera photo nearest the current track position and keeps it in step as the host
 * reports changes to the analysis, the primary track and the track position. UpdateImages merges
 * every non-panorama image collection, sorted along the primary track, into one
 * SortedImageCollection. A binary search on each position change then picks CurrentImageIndex. The
 * CurrentImageIndex setter is the hub of the shared state: it rebuilds CurrentImage, drops any
 * ortho photo, zeroes the settings offsets and raises SelectedImageChanged. Draw and
 * ExtractScanSection both read CurrentTrackInfo and Settings, so they follow whichever station is
 * current.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;

using Sde;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Brimeto.Rw.OrthoPhoto;
using SharpGL;
using SharpGL.Enumerations;

public sealed class OrthoPhotoTool : AvalonToolBase, IAnalysisAvalonTool
{
    private const string OrthoPhotoContentId = "OrthoPhotoTool";
    private readonly PointCloud3DViewModel _pointCloud3DViewModel;

    private BSplineTrack _primaryTrack;
    private ITrackInfo _currentTrackInfo;
    private OrthoPhotoViewModel _orthoPhoto;
    /// <summary>
    /// Passed to both BinarySearch calls in OnPrimaryTrackPositionChangedAsync. Changing it does
    /// not re-run the search; the new value applies from the next position change.
    /// </summary>
    private double _desiredCameraDistance = 15;
    /// <summary>
    /// Stays Invalid until both a track position and a sorted collection exist. UpdateImages resets
    /// it whenever the merged collection is rebuilt.
    /// </summary>
    private SortedImageCollectionIndex _currentImageIndex = SortedImageCollectionIndex.Invalid;
    private bool _isEnabled;

    private IAnalysis3D _activeAnalysis;

    private bool _isBusy;
    private ICommand _orthoPhotoSettingsCommand;
    private AsyncCommandBase _createOrthoPhotoCommand;
    private ICommand _selectPreviousPhotoCommand;
    private ICommand _selectNextPhotoCommand;
    private AsyncCommandBase _editOrthoPhotoCommand;
    private ICommand _saveOrthoPhotoCommand;

    public OrthoPhotoTool(PointCloud3DViewModel pointCloud3DViewModel) : base(OrthoPhotoContentId)
    {
        _pointCloud3DViewModel = pointCloud3DViewModel ?? throw new ArgumentNullException(nameof(pointCloud3DViewModel));
        Settings = OrthoPhotoSettingsViewModel.Instance;
    }

    static readonly ILog Logger = LogManager.GetLogger(OrthoPhotoContentId);


    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }


    public double DesiredCameraDistance
    {
        get => _desiredCameraDistance;
        set
        {
            _desiredCameraDistance = value;
            OnPropertyChanged(nameof(DesiredCameraDistance));
        }
    }


    public OrthoPhotoSettingsViewModel Settings { get; }

    public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
    {
        Settings.BaseDirectory = project.ProfilesDirectory;
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Settings are saved before any state is cleared. Clearing OrthoPhoto and the index releases
    /// the current view models before the temp files are deleted.
    /// </summary>
    public ValueTask OnProjectClosingAsync()
    {
        // Swallows every delete failure so that closing the project always completes. The path is
        // null when no project is current.
        void TryDelete(string fn)
        {
            if (fn == null || !File.Exists(fn))
                return;

            try
            {
                File.Delete(fn);
            }
            catch
            {
            }
        }

        Settings.SaveSettings();
        OrthoPhoto = null;
        CurrentImageIndex = SortedImageCollectionIndex.Invalid;

        TryDelete(TempImageFile);
        TryDelete(TempImageFile2);

        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// The old analysis is unsubscribed before the swap, so its collection changes no longer
    /// trigger UpdateImages. Setting this does not rebuild the images itself.
    /// </summary>
    public IAnalysis3D ActiveAnalysis
    {
        get => _activeAnalysis;
        set
        {
            if (_activeAnalysis != null)
            {
                _activeAnalysis.NodesCollectionChanged -= OnAnalysisNodesCollectionChanged;
            }
            _activeAnalysis = value;
            if (value != null)
            {
                value.NodesCollectionChanged += OnAnalysisNodesCollectionChanged;
            }
        }
    }

    private void OnAnalysisNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A hidden tool skips the rebuild. OnToolActivatedAsync rebuilds through
        // OnPrimaryTrackChangedAsync when the tool is shown again.
        if (IsVisible)
        {
            UpdateImages();
        }
    }

    /// <summary>
    /// The order matters: the track comes first so the sorted collection exists, then the position
    /// picks an index. The event is raised explicitly here because the CurrentImageIndex setter
    /// raises it only when IsVisible is already true.
    /// </summary>
    public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo,
        CameraChangedEventArgs cameraOrientation)
    {
        await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
        await OnPrimaryTrackPositionChangedAsync(null, trackInfo);

        var imageMetadata = CurrentImage?.ImageData;
        SelectedImageChanged?.Invoke(this, new SelectedImageChangedEventArgs(imageMetadata));
    }

    public ValueTask OnToolDeactivatedAsync()
    {
        SelectedImageChanged?.Invoke(this, new SelectedImageChangedEventArgs(null));
        return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        if (primaryLink != null)
        {
            PrimaryTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        }
        else
        {
            PrimaryTrack = null;
        }

        UpdateImages();
    }

    public BSplineTrack PrimaryTrack
    {
        get => _primaryTrack;
        private set
        {
            _primaryTrack = value;
            OnPropertyChanged(nameof(PrimaryTrack));
            // CurrentImageDistance is raised as well so that bound views refresh it together with
            // the track.
            OnPropertyChanged(nameof(CurrentImageDistance));
        }
    }

    /// <summary>
    /// The search first runs with true and falls back to false only when that finds nothing. A null
    /// position or a missing collection leaves the index Invalid.
    /// </summary>
    public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
    {
        CurrentTrackInfo = trackInfo;

        var sorted = SortedImageCollection;
        if (trackInfo == null || sorted == null)
        {
            CurrentImageIndex = SortedImageCollectionIndex.Invalid;
            return ValueTask.CompletedTask;
        }

        var newIndex = sorted.BinarySearch(trackInfo, true, DesiredCameraDistance);
        if (newIndex.IsInvalid)
        {
            newIndex = sorted.BinarySearch(trackInfo, false, DesiredCameraDistance);
        }

        CurrentImageIndex = newIndex;
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Setting this alone does not raise CurrentImageDistance; that notification comes from the
    /// CurrentImageIndex setter, which the position handler always calls afterwards.
    /// </summary>
    public ITrackInfo CurrentTrackInfo
    {
        get => _currentTrackInfo;
        set
        {
            _currentTrackInfo = value;
            OnPropertyChanged(nameof(CurrentTrackInfo));
        }
    }

    /// <summary>
    /// With no track or no image collections, both the collection and the index are cleared.
    /// </summary>
    private void UpdateImages()
    {
        var track = PrimaryTrack;
        var activeAnalysis = ActiveAnalysis;
        if (track == null || activeAnalysis?.ImageCollections == null)
        {
            SortedImageCollection = null;
            CurrentImageIndex = SortedImageCollectionIndex.Invalid;
            return;
        }

        var sortedCollections = activeAnalysis.ImageCollections
            .Where(w => !w.IsPanoramaCollection)
            .Select(s => s.GetSortedCollection(track)).ToArray();

        // If the sources are the same as those already merged, the existing collection and the
        // current index are kept, so unrelated node changes do not reset the selected photo.
        if (SortedImageCollection != null && SortedImageCollection.WasMergedFrom(sortedCollections))
        {
            return;
        }

        SortedImageCollection = SortedImageCollection.Merge(sortedCollections);
        // After a real rebuild the index is Invalid until the next position change searches the
        // new collection.
        CurrentImageIndex = SortedImageCollectionIndex.Invalid;
    }

    internal SortedImageCollection SortedImageCollection { get; private set; }

    /// <summary>
    /// Every assignment, even of the same value, discards the ortho photo and resets OffsetX and
    /// OffsetY to 0. This means any edit is lost when the user steps to another photo.
    /// </summary>
    public SortedImageCollectionIndex CurrentImageIndex
    {
        get => _currentImageIndex;
        set
        {
            _currentImageIndex = value;
            OnPropertyChanged(nameof(CurrentImageIndex));
            var imageMetadata = SortedImageCollection?.GetImage(CurrentImageIndex);
            CurrentImage = imageMetadata != null ? new ImageViewModel(imageMetadata) : null;
            OnPropertyChanged(nameof(CurrentImage));
            OnPropertyChanged(nameof(CurrentImageDistance));
            OrthoPhoto = null;
            Settings.OffsetX = 0;
            Settings.OffsetY = 0;
            OnPropertyChanged(nameof(DisplayImage));
            OnPropertyChanged(nameof(DisplayImageFileNotFound));

            if (IsVisible)
            {
                SelectedImageChanged?.Invoke(this, new SelectedImageChangedEventArgs(imageMetadata));
            }
        }
    }

    public ImageViewModel CurrentImage { get; private set; }

    public event EventHandler<SelectedImageChangedEventArgs> SelectedImageChanged;

    /// <summary>
    /// Returns NaN when there is no image or no position; otherwise the signed distance from the
    /// camera to the track centre.
    /// </summary>
    public double CurrentImageDistance
    {
        get
        {
            var imageData = CurrentImage?.ImageData;
            var trackInfo = CurrentTrackInfo;
            if (imageData == null || trackInfo == null)
                return double.NaN;

            return imageData.SignedCameraDistance(trackInfo.TrackCenter);
        }
    }

    public OrthoPhotoViewModel OrthoPhoto
    {
        get => _orthoPhoto;
        set
        {
            // The guard skips redundant notifications and suggested-filename updates when the same
            // instance is assigned again.
            if (value == _orthoPhoto)
            {
                return;
            }

            _orthoPhoto = value;
            OnPropertyChanged(nameof(OrthoPhoto));
            OnPropertyChanged(nameof(DisplayImage));
            if (value != null)
            {
                // The suggested filename is refreshed only when a new ortho photo appears, using
                // the current analysis and station.
                Settings.UpdateSuggestedFilename(ActiveAnalysis, CurrentTrackInfo);
            }
        }
    }

    /// <summary>
    /// An ortho photo, when present, takes precedence over the raw camera image.
    /// </summary>
    public IDisplayImage DisplayImage => OrthoPhoto ?? (IDisplayImage)CurrentImage;

    public bool DisplayImageFileNotFound => DisplayImage is { ImageFileExists: false };

    /// <summary>
    /// Both temp paths live in the project images directory and are null without a current project.
    /// OnProjectClosingAsync deletes them.
    /// </summary>
    internal string TempImageFile
    {
        get
        {
            var appFolder = GedoScan2Project.Current?.ImagesDirectory;
            return appFolder != null ? Path.Combine(appFolder, "__tempFile.jpg") : null;
        }
    }

    internal string TempImageFile2
    {
        get
        {
            var appFolder = GedoScan2Project.Current?.ImagesDirectory;
            return appFolder != null ? Path.Combine(appFolder, "__tempFile2.jpg") : null;
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    /// <summary>
    /// Each command is created on first access and then cached for the lifetime of the tool.
    /// </summary>
    public ICommand SelectPreviousPhotoCommand => _selectPreviousPhotoCommand ??= new SelectPrevNextPhotoCommand(this, selectNext: false);
    public ICommand OrthoPhotoSettingsCommand => _orthoPhotoSettingsCommand ??= new OrthoPhotoSettingsCommand(this);
    public AsyncCommandBase CreateOrthoPhotoCommand => _createOrthoPhotoCommand ??= new CreateOrthoPhotoCommand(this);
    public ICommand SelectNextPhotoCommand => _selectNextPhotoCommand ??= new SelectPrevNextPhotoCommand(this, selectNext: true);
    public AsyncCommandBase EditOrthoPhotoCommand => _editOrthoPhotoCommand ??= new EditOrthoPhotoCommand(this);
    public ICommand SaveOrthoPhotoCommand => _saveOrthoPhotoCommand ??= new SaveOrthoPhotoCommand(this);

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // The frame is drawn only for a visible, selected tool that has loaded images.
        if (!IsVisible || !IsSelected || gl == null)
            return;

        if (SortedImageCollection == null)
            return;

        var trackInfo = CurrentTrackInfo;
        if (trackInfo != null)
        {
            var dim = Settings.OrthoPhotoDimensions;
            DrawOrthoPhotoDimensions(gl, cameraOffset, dim, trackInfo);
        }

        void DrawOrthoPhotoDimensions(OpenGL gl, Point3D cameraOffset, OrthoPhotoDimensions dim, ITrackInfo ti)
        {
            // Vertices are given relative to cameraOffset, matching the local coordinates the view
            // passes in.
            var localCenter = ti.TrackCenter - cameraOffset;

            gl.LineWidth(1);
            // DepthFunction.Always draws the frame over the point cloud regardless of depth.
            gl.DepthFunc(DepthFunction.Always);

            // For example, Bottom = -1 and Top = 5 give a vertical segment from 1 unit below to 5
            // units above the track centre along DirectionUpwards.
            var localBottom = localCenter + dim.Bottom * ti.DirectionUpwards;
            var localTop = localCenter + dim.Top * ti.DirectionUpwards;

            var localLeft = localCenter + dim.Left * ti.DirectionRight;
            var localRight = localCenter + dim.Right * ti.DirectionRight;

            // The first two vertex pairs form a cross through the track centre; the following
            // pairs draw an L-shaped bracket at each corner of the frame.
            gl.Begin(BeginMode.Lines);
            gl.Color(1f, 1f, 0, .7f);
            gl.Vertex(localBottom);
            gl.Vertex(localTop);
            gl.Vertex(localLeft);
            gl.Vertex(localRight);

            var ll = localBottom + dim.Left * ti.DirectionRight;
            var lr = localBottom + dim.Right * ti.DirectionRight;
            var ul = localTop + dim.Left * ti.DirectionRight;
            var ur = localTop + dim.Right * ti.DirectionRight;

            // Bracket arms are 5% of the frame width and height; for example, Left = -5 and Right
            // = 5 give horizontal arms of 0.5.
            var offsetX = .05 * (dim.Right - dim.Left);
            var offsetY = .05 * (dim.Top - dim.Bottom);

            // Each corner gets two segments pointing into the frame: lower corners step up, upper
            // corners step down, left corners step right and right corners step left.
            gl.Vertex(ll + offsetY * ti.DirectionUpwards);
            gl.Vertex(ll);
            gl.Vertex(ll);
            gl.Vertex(ll + offsetX * ti.DirectionRight);

            gl.Vertex(lr + offsetY * ti.DirectionUpwards);
            gl.Vertex(lr);
            gl.Vertex(lr);
            gl.Vertex(lr - offsetX * ti.DirectionRight);

            gl.Vertex(ul - offsetY * ti.DirectionUpwards);
            gl.Vertex(ul);
            gl.Vertex(ul);
            gl.Vertex(ul + offsetX * ti.DirectionRight);

            gl.Vertex(ur - offsetY * ti.DirectionUpwards);
            gl.Vertex(ur);
            gl.Vertex(ur);
            gl.Vertex(ur - offsetX * ti.DirectionRight);
            gl.End();
        }
    }

    /// <summary>
    /// Returns an empty array when the analysis, track or position is missing.
    /// </summary>
    internal ScanSectionPoint[] ExtractScanSection(double halfProfileThickness)
    {
        var activeAnalysis = ActiveAnalysis;
        var track = PrimaryTrack;
        var trackInfo = CurrentTrackInfo;
        if (activeAnalysis == null || track == null || trackInfo == null)
            return Array.Empty<ScanSectionPoint>();

        Logger.Info("EnumerateScanSection prepare");
        var sdePointSets = _pointCloud3DViewModel.PointCloudModels.Select(s => s.SdePointSet).ToArray();
        // The section bounds come from the same Settings dimensions that define the ortho photo
        // frame.
        var dimensions = new Bounds2D(Settings.DimensionLeft, Settings.DimensionBottom, Settings.DimensionRight,
            Settings.DimensionTop);
        var stationDetail = new StationInterval(activeAnalysis, track, trackInfo.InternalStation, halfProfileThickness,
            dimensions);
        var obb = stationDetail.OrientedBoundingBox;
        var map = stationDetail.InverseAffineTransformCache;

        // Chainage is stored relative to the current station, so points lying exactly at the
        // station get 0.
        var targetLocalChainage = trackInfo.LocalStation;
        using var filter = new FilterByBox(obb.Origin.ToSde(), obb.Axis1.ToSde(), obb.Axis2.ToSde(), obb.Axis3.ToSde());
        using var cloud = new Cloud(sdePointSets, null, 0);
        using var it1 = new FilterByBoxIterator<ScanSectionPoint>(filter, cloud, p =>
        {
            // Luminance is moved into the high byte of the 16-bit intensity; for example, 128
            // becomes 32768.
            var intensity = (ushort)(p.Luminance << 8);
            var pt = new Point3D(p.X, p.Y, p.Z);
            // The cached inverse transform maps a world point into track-relative lateral, height
            // and chainage values.
            var distributed = map.Transform(pt);
            var sectionX = (float)distributed.Lateral;
            var sectionY = (float)distributed.Height;
            var chainage = (float)(distributed.LocalChainage - targetLocalChainage);
            return new ScanSectionPoint(sectionX, sectionY, chainage, intensity);
        });
        Logger.Info("EnumerateScanSection begin");
        var list = new List<ScanSectionPoint>();
        // The iterator yields points in chunks, and every chunk is gathered into memory before the
        // array is returned.
        foreach (var t in it1.EnumerateChunks())
        {
            list.AddRange(t);
        }
        Logger.Info("EnumerateScanSection end");
        return list.ToArray();
    }
}
