/*
 * Builds the explorer node for a folder of images: TryLoad reads the folder's metadata.csv and
 * optional IMS camera metadata, then builds the node. The node sorts its images along a track,
 * caching only the last result, and can turn them into track-based images through the camera
 * geometry. Load failures are logged and reported as false instead of being thrown.
 */
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Cameras;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Images;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OrthoPhoto.Gedo;
using Brimeto.Rw.OrthoPhoto.IO;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images
{
    /// <summary>
    /// Interaction logic for ImageCollectionNodeView.xaml
    /// </summary>
    public partial class ImageCollectionNodeView
    {
        public ImageCollectionNodeView()
        {
            InitializeComponent();
        }
    }

    public class ImageCollectionNodeViewModel : TreeViewNodeViewModel, IImageCollection
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("ImageCollectionNodeViewModel");
        private readonly Analysis3DNodeViewModel _parentAnalysis;
        private SortedImageCollection _lastSortResult = null;
        private RemoveImageCollectionCommand _removeImageCollectionCommand;

        /// <summary>
        /// Returns false and a null vm when there is no current project, the header is null, the
        /// collection folder or its metadata.csv is missing, or reading the CSV throws.
        /// </summary>
        public static bool TryLoad(string header, out ImageCollectionNodeViewModel vm)
        {
            vm = null;
            var project = GedoScan2Project.Current;
            if (project == null || header == null)
                return false;

            var imageCollectionDirectory = Path.Combine(project.ImagesDirectory, header);
            if(Directory.Exists(imageCollectionDirectory) == false)
                return false;

            var metadataFile = Path.Combine(imageCollectionDirectory, "metadata.csv");
            if (File.Exists(metadataFile) == false)
                return false;

            ImageMetadata[] loadedImages;
            try
            {
                using var reader = new StreamReader(metadataFile);
                // ToArray reads every record while the reader is still open. Any parse error is
                // caught below.
                loadedImages = ImageMetadataSerializer.Read(reader, project.WorkingDirectory).ToArray();
            }
            catch (Exception ex)
            {
                ImageCollectionNodeViewModel.Logger.Error("failed to load image collection", ex);
                return false;
            }

            // The IMS file is optional. If it is missing or cannot be read, the error is logged
            // and the node is still created with null IMS metadata, which later disables
            // TryTransform and WasCreatedFrom.
            ImsCameraMeasurementMetadata ims = null;
            try
            {
                var imsMetaFile =
                    Path.Combine(imageCollectionDirectory, "ImsCameraMeasurementMetadata.json");
                if (File.Exists(imsMetaFile))
                {
                    ims = ImsCameraMeasurementMetadata.Read(imsMetaFile);
                }
            }
            catch (Exception ex)
            {
                ImageCollectionNodeViewModel.Logger.Error("failed to read IMS camera measurement metadata", ex);
            }

            vm = new ImageCollectionNodeViewModel(header, loadedImages, ims);
            return true;
        }

        private readonly object _sortLock = new object();

        public ImageCollectionNodeViewModel(
            string header, 
            ImageMetadata[] images, 
            ImsCameraMeasurementMetadata imsCameraMeasurementMetadata)
            : base(header)
        {
            this.Images = images ?? throw new ArgumentNullException(nameof(images));
            this.ImsCameraMeasurementMetadata = imsCameraMeasurementMetadata;
            this.CanBeSelected = true;

            // This is computed once from the images given to the constructor. An empty collection
            // gives false.
            this.IsPanoramaCollection = images.Any(a => a.IsPanorama);
        }

        /// <summary>A link of the collection into a 3D analysis.</summary>
        public ImageCollectionNodeViewModel(ImageCollectionNodeViewModel source, Analysis3DNodeViewModel parentAnalysis)
            : this(source.Header, source.Images, source.ImsCameraMeasurementMetadata)
        {
            this._parentAnalysis = parentAnalysis;
        }

        #region IImageCollection Implementation

        public string Name => Header;

        public ImageMetadata[] Images { get; }

        public int ImagesCount => Images.Length;

        public IAnalysis3D ParentAnalysis3D => this._parentAnalysis;

        public bool IsLink => this._parentAnalysis != null;

        public bool IsPanoramaCollection { get; }

        /// <summary>
        /// Double-checked cache: a quick lock-free check, then a second check under _sortLock, so
        /// concurrent callers with the same track trigger only one SortedImageCollection.Create.
        /// Only the most recent track is cached, so alternating between two tracks re-sorts each
        /// time.
        /// </summary>
        public SortedImageCollection GetSortedCollection(BSplineTrack track)
        {
            ArgumentNullException.ThrowIfNull(track);

            // The field is copied to a local once, so the null check and the track comparison see
            // the same result object even if another thread replaces it.
            var lastSortResult = _lastSortResult;
            if (lastSortResult?.Track != null && lastSortResult.Track == track)
            {
                return lastSortResult;
            }

            lock (_sortLock)
            {
                // The field is read again inside the lock, because another thread may have stored
                // a result for this track while this one waited.
                lastSortResult = _lastSortResult;
                if (lastSortResult?.Track != null && lastSortResult.Track == track)
                {
                    return lastSortResult;
                }

                this._lastSortResult = SortedImageCollection.Create(this, track);
                return this._lastSortResult;
            }
        }

        public ImsCameraMeasurementMetadata ImsCameraMeasurementMetadata { get; }

        /// <summary>
        /// Matches when the IMS metadata's parent measurement name equals the given node's header.
        /// The result is false if either side is null.
        /// </summary>
        public bool WasCreatedFrom(ParentMeasurementNodeViewModel imsParentMeasurement)
        {
            var ims = this.ImsCameraMeasurementMetadata;
            return ims != null && imsParentMeasurement != null &&
                   ims.ImsParentMeasurement == imsParentMeasurement.Header;
        }

        /// <summary>
        /// The method needs camera geometry from the IMS metadata and a calculator built from
        /// track, camera and scan geometry. If either is missing it returns false, and images keeps
        /// the null set below.
        /// </summary>
        public bool TryTransform(BSplineTrack track, ScanGeometry scanGeo, out ImageMetadata[] images)
        {
            ArgumentNullException.ThrowIfNull(track);
            ArgumentNullException.ThrowIfNull(scanGeo);

            images = null;

            var cameraGeo = this.ImsCameraMeasurementMetadata?.CameraGeometry;
            if (cameraGeo == null)
                return false;

            if (!GedoCameraCalculator.TryCreate(track, cameraGeo, scanGeo, out var calc))
                return false;

            return calc.TryBulkTransform(this.Images, out images);
        }

        #endregion

        public System.Windows.Input.ICommand RemoveImageCollectionCommand
        {
            get
            {
                return _removeImageCollectionCommand ??=
                    new RemoveImageCollectionCommand(this);
            }
        }
    }
}
