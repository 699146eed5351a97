/*
 * Imports a Terra camera run. The camera file and run file chosen in the dialog are parsed into
 * image metadata. The shared ImagesImport steps then create the collection folder, optionally copy
 * without stitching, and save metadata.csv before the collection is loaded into the images tree.
 * No measurement link file is written for this kind of collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OrthoPhoto.Terra;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images
{
  public sealed class ImportTerraImagesCommand : CommandBase
  {
    private readonly RootImagesNodeViewModel _rootNode;

    public ImportTerraImagesCommand(RootImagesNodeViewModel rootNode)
    {
      _rootNode = rootNode ?? throw new ArgumentNullException(nameof(rootNode));
      ListenToAppArmorChanges();
    }

    public override bool CanExecute(object parameter)
    {
      // Only the GS2Ems license enables this importer.
      return AppArmor.Check(AppArmor.License.GS2Ems);
    }

    protected override void DoExecute(object parameter)
    {
      ImportTerraImagesDialog dlg = new ImportTerraImagesDialog();
      if (dlg.ShowDialog() != true)
      {
        return;
      }

      GedoScan2Project project = GedoScan2Project.Current;
      ImportTerraImagesViewModel vm = dlg.ViewModel;

      // A missing view model, remaining validation errors or no open project end the command
      // without any message.
      if (vm is null || vm.HasErrors || project is null)
      {
        return;
      }

      ImageMetadata[] metadata;
      try
      {
        metadata = this.ParseTerraMetadata(vm);
      }
      catch (InvalidDataException e)
      {
        string localized = Localizer.Get("Common/Error");
        // A wrapped missing-file error shows the file name when the exception carries one,
        // otherwise its message. Other data errors show Source, which for a bad camera file is its
        // path.
        if (e.InnerException is FileNotFoundException fnf)
        {
          Dialogs.Show(Localizer.Get("Validation/FileNotFound") + Environment.NewLine +
                       (string.IsNullOrEmpty(fnf.FileName) ? fnf.Message : fnf.FileName),
                       localized, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
          Dialogs.Show(Localizer.Get("InvalidDataException/Message") + Environment.NewLine + e.Source, localized,
                       MessageBoxButton.OK, MessageBoxImage.Error);
        }

        return;
      }

      string targetDir = ImagesImport.CreateTargetDir(project, vm.Name);

      Logger.InfoFormat("{0} {1} images into '{2}'",
                        vm.CopyImagesIntoProject ? "Copy" : "Link",
                        metadata.Length,
                        targetDir);

      // Terra images are never stitched.
      if (vm.CopyImagesIntoProject
          && !ImagesImport.CopyImagesIntoProject(metadata, targetDir, stitchImages: false))
      {
        return;
      }

      // Use relative paths for internal purpose
      ImagesImport.MakeRelativePaths(metadata, project);

      ImagesImport.SaveMetadata(metadata, targetDir);

      _rootNode.LoadImageCollection(vm.Name);
    }

    /// <summary>
    /// The camera file is parsed first because the run file parser takes it. An unparsable camera
    /// file becomes InvalidDataException with the path as Source.
    /// </summary>
    private ImageMetadata[] ParseTerraMetadata(ImportTerraImagesViewModel vm)
    {
      this.Logger.InfoFormat("Parse terra cam file '{0}'", vm.SelectedCameraFile);
      if (!TerraCamFile.TryParse(vm.SelectedCameraFile, out TerraCamFile cg))
      {
        throw new InvalidDataException("Invalid camera file: '" + vm.SelectedCameraFile + "'")
              { Source = vm.SelectedCameraFile };
      }

      this.Logger.InfoFormat("parse terra run file '{0}'", vm.SelectedTerraRunFile);
      using (TerraRunFileParser reader = new TerraRunFileParser(vm.SelectedTerraRunFile, vm.ImagesDirectory, cg))
      {
        // ToArray reads every item before the using block disposes the parser; a lazy sequence
        // returned here would be read after disposal.
        return reader.ReadCsvItems().ToArray();
      }
    }
  }
}
