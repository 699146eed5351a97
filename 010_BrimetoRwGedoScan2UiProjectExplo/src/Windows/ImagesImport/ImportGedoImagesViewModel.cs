/*
 * Backs the dialog that matches images in a folder to the image points recorded in a measurement's
 * IMU data. The constructor lists the measurements that can be imported and snapshots the image
 * folder names already in the project. Changing the measurement or the folder raises the derived
 * count properties, and choosing a measurement resets Name. EnumerateMatchingImages joins each
 * image point's PointNo with a file in ImagesDirectory. The validator needs a measurement, at
 * least one matching file, an existing camera file and a unique ASCII name, and the import reads
 * its track and scan geometry through the two internal getters.
 */
using FluentValidation;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport
{
    public sealed class ImportGedoImagesViewModel : ValidatableViewModelBase<ImportGedoImagesViewModel>
    {
        public const string CameraGeometryFileFilter = "GEDO Camera Geometry|*.cam";
        private MeasurementNodeViewModel? _selectedMeasurement;
        private string? _imagesDirectory;
        private string? _selectedCameraFile;
        private bool _copyImagesIntoProject;
        private string? _name;
        private bool _stitchImages;
        private bool _copyImagesIntoProjectEnabled = true;

        public ImportGedoImagesViewModel()
        {
            GedoScan2Project project = GedoScan2Project.Current ?? throw new InvalidOperationException();
            ProjectExplorerTool pet = ProjectExplorerTool.Instance ?? throw new ApplicationException();
            // Only the child nodes of qualifying parents are offered, so a listed node may lack
            // its own raw data; this is why later lookups fall back to MotherNode.
            MeasurementsWithImages = pet.MeasurementsRootNode.Nodes.OfType<ParentMeasurementNodeViewModel>()
                .Where(FilterImuMeasurementsWithImages)
                .SelectMany(s => s.Nodes)
                .ToArray();
            // Sets the fields directly, so the setter's side effects do not run during
            // construction.
            _selectedMeasurement = MeasurementsWithImages.FirstOrDefault();
            _name = _selectedMeasurement?.UniqueName;
            ImagesFolderBrowserDefaultDirectory = project.BaseDirectory;
            // Keeps the last path segment of each subfolder, lower-cased: "...\Images\Run01" gives
            // "run01". This is a one-time snapshot, so folders created after the dialog opens are
            // not seen.
            ExistingNames = [.. project is not null ? Directory.EnumerateDirectories(project.ImagesDirectory).Select(Path.GetFileName).Select(s => s!.ToLowerInvariant()) : []];
        }

        /// <summary>
        /// Returns true as soon as any section has a point of either image type; sections with null
        /// Points are skipped.
        /// </summary>
        private static bool FilterImuMeasurementsWithImages(ParentMeasurementNodeViewModel? m)
        {
            IMUMeasurementSection[]? sections = m?.RawData?.IMUData?.MeasurementSections;
            if (sections is null)
                return false;
            foreach (IMUMeasurementSection sec in sections)
            {
                if (sec.Points is not null)
                {
                    if (sec.Points.Any(a => a.Type is MeasurementPointType.ImageExtern or MeasurementPointType.ImageIntern))
                        return true;
                }
            }
            return false;
        }

        public MeasurementNodeViewModel[] MeasurementsWithImages { get; }

        public MeasurementNodeViewModel? SelectedMeasurement
        {
            get => _selectedMeasurement;
            set
            {
                // Both count properties derive from the selected measurement, so they are raised
                // together with it.
                _selectedMeasurement = value;
                OnPropertyChanged(nameof(SelectedMeasurement));
                OnPropertyChanged(nameof(SelectedMeasurementImagesCount));
                OnPropertyChanged(nameof(MatchingImagesCount));
                // Overwrites any name the user typed with the new measurement's UniqueName;
                // clearing the selection keeps the current name.
                if (value is not null)
                    Name = value.UniqueName;
            }
        }

        public int SelectedMeasurementImagesCount => EnumerateImuCameraPoints().Count();

        public string? ImagesFolderBrowserDefaultDirectory { get; }

        public string? ImagesDirectory
        {
            get => _imagesDirectory;
            set
            {
                // Skips the notifications when the same path is assigned again.
                if (value == _imagesDirectory)
                    return;
                _imagesDirectory = value;
                OnPropertyChanged(nameof(ImagesDirectory));
                OnPropertyChanged(nameof(MatchingImagesCount));
            }
        }

        /// <summary>
        /// Probes the file system once per image point on every read.
        /// </summary>
        public int MatchingImagesCount => EnumerateMatchingImages().Count();

        public string? SelectedCameraFile
        {
            get => _selectedCameraFile;
            set
            {
                _selectedCameraFile = value;
                OnPropertyChanged(nameof(SelectedCameraFile));
            }
        }

        public bool CopyImagesIntoProject
        {
            get => _copyImagesIntoProject;
            set
            {
                _copyImagesIntoProject = value;
                OnPropertyChanged(nameof(CopyImagesIntoProject));
            }
        }

        public bool StitchImages
        {
            get => _stitchImages;
            set
            {
                _stitchImages = value;
                OnPropertyChanged(nameof(StitchImages));
            }
        }

        /// <summary>
        /// Checked on every read; no change notification is raised, so the UI sees the value only
        /// when it reads the binding.
        /// </summary>
        public bool StitchImagesEnabled => File.Exists(CopyImagesTask.Insta360StitcherPath);

        public bool CopyImagesIntoProjectEnabled
        {
            get => _copyImagesIntoProjectEnabled;
            set
            {
                _copyImagesIntoProjectEnabled = value;
                OnPropertyChanged(nameof(CopyImagesIntoProjectEnabled));
            }
        }

        public string? Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string[] ExistingNames { get; }

        protected override IValidator<ImportGedoImagesViewModel> Validator()
        {
            InlineValidator<ImportGedoImagesViewModel> validator = new InlineValidator<ImportGedoImagesViewModel>();
            validator.RuleFor(vm => vm.SelectedMeasurement).NotNull();
            // The value is ignored, and the rule fails when no file matches. The error is shown on
            // the folder field but also depends on the selected measurement.
            validator.RuleFor(vm => vm.ImagesDirectory).Must((vm, _) => vm.MatchingImagesCount > 0);
            // A null or missing path fails because File.Exists returns false for it.
            validator.RuleFor(vm => vm.SelectedCameraFile).Must(File.Exists!);
            validator.RuleFor(vm => vm.Name).NotEmpty().Must(SelectedNameIsValidAndUnique);
            return validator;
        }

        private static bool SelectedNameIsValidAndUnique(ImportGedoImagesViewModel vm, string? name)
        {
            // Rejects any non-ASCII character and compares lower-cased, so "Run01" fails if a
            // folder "run01" exists, and "Straße" fails on "ß".
            return name is not null && name.All(char.IsAscii) && !vm.ExistingNames.Contains(name.ToLowerInvariant());
        }

        /// <summary>
        /// Tries to enumerate the "ImageExtern" or "ImageIntern" measurement points in the IMU data.
        /// </summary>
        /// <returns>The IMU measurement points referencing images.</returns>
        public IEnumerable<IMUPointInfo> EnumerateImuCameraPoints()
        {
            // Prefers the node's own IMU sections and uses the parent node's only when that chain
            // yields null.
            IMUMeasurementSection[]? imuSections = SelectedMeasurement?.RawData?.IMUData?.MeasurementSections ?? SelectedMeasurement?.MotherNode?.RawData?.IMUData?.MeasurementSections;
            if (imuSections is null)
                return [];
            // Lazy, so every count re-reads the sections.
            return imuSections.SelectMany(s => s.Points ?? Enumerable.Empty<IMUPointInfo>()).Where(w => w.Type is MeasurementPointType.ImageExtern or MeasurementPointType.ImageIntern);
        }

        /// <summary>
        /// Enumerates all images that are referenced in the IMU data and exist in the <see cref="ImagesDirectory"/>.
        /// </summary>
        public IEnumerable<(IMUPointInfo imuPoint, FileInfo file)> EnumerateMatchingImages(bool sort = false)
        {
            string? directory = ImagesDirectory;
            // A null directory also ends here, because Directory.Exists(null) is false.
            if (!Directory.Exists(directory))
                yield break;
            IEnumerable<IMUPointInfo> imuPoints = EnumerateImuCameraPoints();
            if (sort)
                imuPoints = imuPoints.OrderBy(o => o.TimestampMs);
            foreach (IMUPointInfo p in imuPoints)
            {
                string name = p.PointNo;
                // PointNo is the file name relative to the folder. For example, points "a.jpg",
                // "b.jpg" and "c.jpg" with only a.jpg and c.jpg on disk yield 2 pairs.
                FileInfo fi = new FileInfo(Path.Combine(directory, name));
                if (fi.Exists)
                    yield return (p, fi);
            }
        }

        internal BSplineTrack GetSelectedTrack()
        {
            // Throws when no measurement is selected or it has no track.
            return SelectedMeasurement?.TrackNode?.Track ?? throw new ApplicationException();
        }

        internal ScanGeometry GetSelectedScanGeometry()
        {
            // Uses the same own-then-parent fallback as EnumerateImuCameraPoints.
            var data = SelectedMeasurement?.RawData ?? SelectedMeasurement?.MotherNode?.RawData;
            if (data is null)
                throw new InvalidOperationException();
            return data.Scanner ?? throw new InvalidOperationException();
        }
    }
}
