/*
 * Backs the run-file import dialog, where one chosen file drives the other fields. Setting the run
 * file takes its folder as the images folder and its base name as the default Name. While no
 * camera file is chosen, it guesses the first CSV in the parent of that folder. ImagesCount counts
 * the top-level JPG files, and the validator requires the folder, at least one image, an existing
 * run file and camera file, and a unique ASCII name.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport
{
    public sealed class ImportTerraImagesViewModel : ValidatableViewModelBase<ImportTerraImagesViewModel>
    {
        public const string ImageFilePattern = "*.jpg";
        public const string CsvFilePattern = "*.csv";

        private string? _selectedTerraRunFile;
        private string? _selectedCameraFile;
        private bool _copyImagesIntoProject;
        private string? _name;

        public ImportTerraImagesViewModel()
        {
            GedoScan2Project project = GedoScan2Project.Current;
            // With no current project, ExistingNames stays empty and any ASCII name passes the
            // uniqueness check.
            ExistingNames = [.. project is not null ? Directory.EnumerateDirectories(project.ImagesDirectory).Select(Path.GetFileName).Select(s => s!.ToLowerInvariant()) : []];
        }

        public string? SelectedTerraRunFile
        {
            get => _selectedTerraRunFile;
            set
            {
                _selectedTerraRunFile = value;
                OnPropertyChanged(nameof(SelectedTerraRunFile));
                // An unknown path clears ImagesDirectory but leaves the name from an earlier file.
                if (value != null && File.Exists(value))
                {
                    FileInfo fi = new FileInfo(value);
                    ImagesDirectory = fi.DirectoryName;
                    Name = Path.GetFileNameWithoutExtension(fi.Name);
                }
                else
                    ImagesDirectory = null;
                // ImagesDirectory has a private setter that raises nothing, so its change is
                // announced here.
                OnPropertyChanged(nameof(ImagesDirectory));
                OnPropertyChanged(nameof(ImagesCount));
                // Fills the camera file only while it is null, so an earlier guess or choice
                // survives a new run file.
                SelectedCameraFile ??= GuessCamFile(ImagesDirectory);
            }
        }

        /// <summary>
        /// For "D:\Run1\Img\run1.txt" the images folder is "D:\Run1\Img", and the first "*.csv" in
        /// "D:\Run1" is returned. It returns null at a drive root or when no CSV exists. "First"
        /// follows file-system enumeration order.
        /// </summary>
        private static string? GuessCamFile(string? imagesDirectory)
        {
            if (imagesDirectory == null)
                return null;
            DirectoryInfo? parentDirectory = Directory.GetParent(imagesDirectory);
            if (parentDirectory == null)
                return null;
            return parentDirectory.EnumerateFiles(CsvFilePattern).FirstOrDefault()?.FullName;
        }

        public string? ImagesDirectory { get; private set; }

        public int ImagesCount
        {
            get
            {
                string? directory = ImagesDirectory;
                if (directory == null || !Directory.Exists(directory))
                    return 0;
                // Counts only files directly in the folder, not in subfolders, and reads the disk
                // on every call.
                return Directory.EnumerateFiles(directory, ImageFilePattern).Count();
            }
        }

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

        protected override IValidator<ImportTerraImagesViewModel> Validator()
        {
            InlineValidator<ImportTerraImagesViewModel> validator = new InlineValidator<ImportTerraImagesViewModel>();
            // The value must be an existing folder and must also hold at least one JPG.
            validator.RuleFor(vm => vm.ImagesDirectory).Must(Directory.Exists!).Must((vm, _) => vm.ImagesCount > 0);
            validator.RuleFor(vm => vm.SelectedTerraRunFile).Must(File.Exists!);
            validator.RuleFor(vm => vm.SelectedCameraFile).Must(File.Exists!);
            validator.RuleFor(vm => vm.Name).NotEmpty().Must(SelectedNameIsValidAndUnique);
            return validator;
        }

        private static bool SelectedNameIsValidAndUnique(ImportTerraImagesViewModel vm, string? name)
        {
            // Same rule as the folder-matching dialog: ASCII only and case-insensitively unique
            // against the snapshot of image folder names.
            return name is not null && name.All(char.IsAscii) && !vm.ExistingNames.Contains(name.ToLowerInvariant());
        }
    }
}
