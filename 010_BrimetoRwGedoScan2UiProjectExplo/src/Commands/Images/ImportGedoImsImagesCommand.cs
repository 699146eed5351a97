/*
 * Imports images synchronized to an IMS trajectory. After the dialog, the camera geometry is read
 * and each matching image is paired with its trajectory annotation to compute oap, la, side and
 * the camera intrinsics. The shared ImagesImport steps then create the folder, optionally copy
 * with stitching, and save metadata.csv and the measurement link JSON. Finally the collection is
 * loaded into the images tree. ReadImageMetadata is a lazy iterator, so all its work, including
 * loading the trajectory, runs inside the ToArray call in DoExecute.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.Core.Devices.Cameras;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OrthoPhoto.Gedo;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Size = System.Drawing.Size;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images
{
  internal sealed class ImportGedoImsImagesCommand : CommandBase
  {
    /// <summary>
    /// Resolved from the service locator when the command is constructed.
    /// </summary>
    private readonly ILogger<ImportGedoImsImagesCommand> _logger = ServiceLocator.Services.GetRequiredService<ILogger<ImportGedoImsImagesCommand>>();
    private readonly RootImagesNodeViewModel _rootNode;

    public ImportGedoImsImagesCommand(RootImagesNodeViewModel rootNode)
    {
      _rootNode = rootNode
                  ?? throw new ArgumentNullException(nameof(rootNode));
    }

    public override bool CanExecute(object parameter)
    {
      // Enabled by either the Track5 or the GS2Ems license.
      return AppArmor.Check(AppArmor.License.Track5) || AppArmor.Check(AppArmor.License.GS2Ems);
    }

    protected override void DoExecute(object parameter)
    {
      ImportGedoImagesDialog dlg = new ImportGedoImagesDialog();
      if (dlg.ShowDialog() != true)
      {
        return;
      }

      ImportGedoImagesViewModel vm = dlg.ViewModel;
      if (vm.HasErrors)
      {
        throw new InvalidOperationException(vm.Errors);
      }

      _logger.LogInformation("Load camera geometry...");

      CameraGeometry camGeo = ImagesImport.ReadCameraGeometry(vm.SelectedCameraFile);

      ImageMetadata[] metadata;
      try
      {
        // ToArray drives the lazy iterator here, inside the try, so failures during the read are
        // caught. InvalidDataException shows an error dialog with its Source, and anything else is
        // logged and shown with its message; in both cases nothing has been created yet.
        metadata = ReadImageMetadata(vm, camGeo).ToArray();
      }
      catch (InvalidDataException e)
      {
        string localized = Localizer.Get("Common/Error");
        Dialogs.Show(Localizer.Get("InvalidDataException/Message") + Environment.NewLine + e.Source, localized,
                     MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      catch (Exception e)
      {
        _logger.LogError(e, "failed");
        Dialogs.Show(e.Message, Localizer.Get("Common/Error"),
                     MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      // This happens when every image was skipped, and it aborts before any folder is created.
      if (metadata.Length == 0)
      {
        throw new InvalidDataException("Failed to connect images with given trajectory");
      }

      var project = GedoScan2Project.Current ?? throw new ApplicationException();

      string targetDir = ImagesImport.CreateTargetDir(project, vm.Name);

      // The logged count is the view model's matching count, which still includes images skipped
      // in ReadImageMetadata.
      _logger.LogInformation("{CopyOrLink} {count} images into '{dir}'", vm.CopyImagesIntoProject ? "Copy" : "Link",
                             vm.MatchingImagesCount, targetDir);

      // A cancelled copy has already removed the folder, so returning leaves nothing behind. When
      // linking, the images stay in place and the metadata points at them.
      if (vm.CopyImagesIntoProject
          && !ImagesImport.CopyImagesIntoProject(metadata, targetDir, vm.StitchImages))
      {
        return;
      }

      // Use relative paths for internal purpose
      ImagesImport.MakeRelativePaths(metadata, project);

      ImagesImport.SaveMetadata(metadata, targetDir);
      // Only this importer writes the measurement link, because its poses depend on the selected
      // synchronization.
      ImagesImport.SaveMetadata(vm.SelectedMeasurement, camGeo, targetDir);

      _rootNode.LoadImageCollection(vm.Name);
    }

    /// <summary>
    /// Reads only the image header (validateImageData false) and marks an image stitchable when its
    /// width is an exact multiple of its height and at least double it. 6000x2000 gives quotient 3,
    /// remainder 0, so true. 4000x3000 leaves remainder 1000, and 2000x2000 gives quotient 1, so
    /// both are false.
    /// </summary>
    private static (Size imageSize, bool canStitch) ReadImageSize(FileInfo fi)
    {
      using (FileStream stream = fi.OpenRead())
      {
        using Image image = Image.FromStream(stream, false, false);
        Size size = image.Size;
        int remainder = size.Width % size.Height;
        int quotient = size.Width / size.Height;

        bool canStitch = remainder == 0 && quotient >= 2;

        return (size, canStitch);
      }
    }

    private IEnumerable<ImageMetadata> ReadImageMetadata(ImportGedoImagesViewModel vm, CameraGeometry camGeo)
    {
      _logger.LogInformation("Load selected trajectory...");

      BSplineTrack traj = vm.GetSelectedTrack();

      ScanGeometry scanGeo = vm.GetSelectedScanGeometry();
      CameraCalibrationParameters cam = camGeo.CameraCalibrationParameters;

      // Trajectory, camera geometry and scan geometry are all needed to place any image, so
      // failing here aborts the whole import.
      if (!GedoCameraCalculator.TryCreate(traj, camGeo, scanGeo, out GedoCameraCalculator calc))
      {
        throw new ApplicationException();
      }

      _logger.LogInformation("Load images and metadata...");

      using IEnumerator<(IMUPointInfo imuPointInfo, FileInfo img)> it = vm.EnumerateMatchingImages(true).GetEnumerator();
      while (it.MoveNext())
      {
        (IMUPointInfo imuPointInfo, FileInfo img) = it.Current;
        string imageNr = imuPointInfo.PointNo;

        // An image whose point number has no annotation is logged and skipped instead of failing
        // the import.
        if (!calc.TryGetAnnotation(imageNr, out TrackImageAnnotation? anno))
        {
          _logger.LogWarning("Skip missing {img}", imageNr);
          continue;
        }

        // Image sync points have only EOExt; use trajectory for position and attitude of optical center
        if (!calc.TryCalculate(anno, out Point3D oap, out Vector3D la, out Vector3D side))
        {
          // Also skipped when no pose can be computed at the annotation's local station.
          _logger.LogWarning("Skip {img} at local station {localStation}", imageNr, anno.LocalStation);
          continue;
        }

        // Orientation-only annotations are kept and only flagged in the metadata.
        bool isOrientationOnly = anno.Type == Brimeto.Rw.Core.Track.Metadata.Generic.Annotations.TrackAnnotationType.OrientationOnly;

        (Size imageSize, bool canStitch) = ReadImageSize(img);

        // Without calibration parameters, principal point, pixel size and focal length are stored
        // as undefined or NaN and distortion as empty arrays, while pose and stitch flag are kept.
        if (cam is  null)
        {
          yield return new ImageMetadata(img.FullName, imageSize, Point2D.Undefined, double.NaN, Vector2D.Undefined, Array.Empty<double>(), Array.Empty<double>(), oap, la, side, isOrientationOnly, canStitch);
          continue;
        }

        yield return new ImageMetadata(
          img.FullName,
          imageSize,
          cam.GetPrincipalPointPx(),
          cam.GetPixelSizeM(imageSize),
          cam.GetFocalLengthM(),
          cam.GetRadialDistortion(),
          cam.GetTangentialDistortion(),
          oap, la, side,
          isOrientationOnly, canStitch);
      }
    }
  }
}
