/*
 * Shared import steps used by the image import commands, in this order. Read a snake_case camera
 * geometry JSON, create a fresh collection folder under the project's images directory, and
 * optionally copy the images there behind a progress dialog. Then rewrite image paths relative to
 * the working directory and write metadata.csv, plus a measurement link JSON for synchronized
 * imports. Both callers copy before calling MakeRelativePaths, so the copy task receives the paths
 * as the view models produced them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Brimeto.Rw.Core.Devices.Cameras;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OrthoPhoto.Gedo;
using Brimeto.Rw.OrthoPhoto.IO;
using Brimeto.Rw.OrthoPhoto.Terra;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images
{
  internal static class ImagesImport
  {
    /// <summary>
    /// Property names are matched in snake_case, so CameraCalibrationParameters is read from
    /// camera_calibration_parameters.
    /// </summary>
    private static readonly JsonSerializerSettings JsonParserSettings =
      new()
      { ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } };

    [SuppressMessage("ReSharper", "ConvertTypeCheckPatternToNullCheck")]
    public static CameraGeometry ReadCameraGeometry(string fileName)
    {
      if (!File.Exists(fileName))
      {
        throw new FileNotFoundException(fileName);
      }

      JsonSerializer s = JsonSerializer.CreateDefault(JsonParserSettings);
      using (var sr = new StreamReader(fileName))
      {
        using (var jsonReader = new JsonTextReader(sr))
        {
          try
          {
            return s.Deserialize<CameraGeometry>(jsonReader);
          }
          catch (Exception e)
          {
            // Any deserialization failure becomes InvalidDataException with Source set to the file
            // path, so callers can report which file was bad.
            throw new InvalidDataException("failed to read camera geometry", e) { Source = fileName };
          }
        }
      }
    }

    /// <summary>
    /// The folder name is the collection name, which the remove command later combines with
    /// ImagesDirectory to delete it. An existing folder throws InvalidOperationException, so a
    /// collection is never merged or overwritten.
    /// </summary>
    internal static string CreateTargetDir(GedoScan2Project project, string name)
    {
      if (project?.ImagesDirectory == null)
      {
        throw new ApplicationException();
      }

      string targetDir = project.ImagesDirectory;

      targetDir = Path.Combine(targetDir, name);

      if (Directory.Exists(targetDir))
      {
        throw new InvalidOperationException(targetDir);
      }

      Directory.CreateDirectory(targetDir);
      return targetDir;
    }

    internal static bool CopyImagesIntoProject(ImageMetadata[] metadata, string targetDir, bool stitchImages = false)
    {
      CopyImagesTask task = new CopyImagesTask(metadata, targetDir, stitchImages);
      ProgressDialog dialog = new ProgressDialog(Localizer.Get("CopyFilesDialog/Title"), task);
      if (dialog.ShowDialog() == true)
        return true;

      // On cancel or failure the whole target folder is removed recursively, so no half-filled
      // collection remains. A task exception is then rethrown; otherwise false means a cancel, and
      // callers stop before writing any metadata.
      Directory.Delete(targetDir, true);

      if (dialog.Exception != null)
        throw dialog.Exception;

      return false;
    }

    /// <summary>
    /// Only paths under the project base directory are rewritten, in place, relative to the working
    /// directory; linked images elsewhere keep absolute paths. Example: base C:\P, working dir
    /// C:\P\work, image C:\P\images\A\1.jpg becomes ..\images\A\1.jpg.
    /// </summary>
    internal static void MakeRelativePaths(ImageMetadata[] metadata, GedoScan2Project project)
    {
      string baseDir = project.BaseDirectory;
      string workDir = project.WorkingDirectory;

      for (int i = 0; i < metadata.Length; i++)
      {
        string imageFile = metadata[i].ImageFile;
        if (imageFile.StartsWith(baseDir))
        {
          string relativePath = Path.GetRelativePath(workDir, imageFile);
          metadata[i] = metadata[i].CloneWithNewPath(relativePath);
        }
      }
    }

    internal static void SaveMetadata(ImageMetadata[] metadata, string targetDir)
    {
      using (StreamWriter wtr = new StreamWriter(Path.Combine(targetDir, "metadata.csv")))
      {
        ImageMetadataSerializer.Write(metadata, wtr);
      }
    }

    /// <summary>
    /// Records the mother node's header as the IMS measurement, the selected node's header as the
    /// synchronization name, and the camera geometry. A node without a mother node throws
    /// ArgumentException.
    /// </summary>
    public static void SaveMetadata(MeasurementNodeViewModel imsMeasurement, CameraGeometry camGeo, string targetDir)
    {
      ArgumentNullException.ThrowIfNull(imsMeasurement);

      if (imsMeasurement.MotherNode == null)
      {
        throw new ArgumentException(imsMeasurement.ToString(), nameof(imsMeasurement));
      }

      ImsCameraMeasurementMetadata meta =
        new ImsCameraMeasurementMetadata()
        {
          ImsParentMeasurement = imsMeasurement.MotherNode.Header,
          ImsSynchronizationName = imsMeasurement.Header,
          CameraGeometry = camGeo
        };

      string target = Path.Combine(targetDir, "ImsCameraMeasurementMetadata.json");

      ImsCameraMeasurementMetadata.Write(meta, target);
    }
  }
}
