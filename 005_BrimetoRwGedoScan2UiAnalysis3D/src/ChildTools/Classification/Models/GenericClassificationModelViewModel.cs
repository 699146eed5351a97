/*
 * Loads and saves external classification models and wraps one for the classification tool. Each
 * added model is remembered as a small ini file in the user's application data folder, holding
 * only a "ModelFile" entry that points at the model file. EnumerateExistingModels reads those
 * files back, and PersistNewModel writes one after a model is added. The constructor turns the
 * model's defined classes into selectable class view models, and CreateClassificationJob hands the
 * wrapped model to a generic job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using log4net;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.eCognition;
using Brimeto.Rw.eCognition.Generic;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.IO.IniFiles;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models
{
  public sealed class GenericClassificationModelViewModel
    : ViewModelBase, IClassificationModel
  {
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!.Name);

    private readonly GenericClassificationModel _model;

    private static string AppDataLinkDirectory => Path.Combine(Appdata.UserDirectory, "Classification");

    /// <summary>
    /// Lazily yields one view model per ini file in the link folder, or nothing if the folder does
    /// not exist. A file that lacks the entry, or whose model fails to load or throws, is logged
    /// and skipped. A model that loads but is invalid is still yielded after an error is logged,
    /// and it then reports CanExecute as false.
    /// </summary>
    internal static IEnumerable<GenericClassificationModelViewModel> EnumerateExistingModels(ECognitionApiWrapper eCogInstance, Func<string, IEnumerable<string>> getActiveCloudNamesFunc)
    {
      var dir = new DirectoryInfo(AppDataLinkDirectory);
      if (!dir.Exists) yield break;

      foreach (var file in dir.EnumerateFiles("*.ini"))
      {
        Logger.InfoFormat("Load generic classification model metadata from {0}", file.FullName);

        GenericClassificationModelViewModel? succeeded;
        try
        {
          using var reader = new IniStreamReader(file.FullName);
          // Only the first entry whose key exactly matches "ModelFile" is used.
          var modelFileEntry = reader.ReadEntries().ToArray().FirstOrDefault(f => f.Key == "ModelFile")
                   ?? throw new InvalidDataException(file.FullName);
          var modelFile = modelFileEntry.Value ?? throw new InvalidDataException(modelFileEntry.ToString());
          var model = GenericClassificationModel.Load(eCogInstance, modelFile);
          succeeded = new GenericClassificationModelViewModel(model, getActiveCloudNamesFunc);
          if (!model.IsValid)
            Logger.ErrorFormat("Invalid model");
        }
        catch (Exception ex)
        {
          Logger.Error("failed to load generic model metadata", ex);
          succeeded = null;
        }

        if (succeeded != null)
          yield return succeeded;
      }
    }

    internal static void PersistNewModel(GenericClassificationModelViewModel vm)
    {
      var dir = new DirectoryInfo(AppDataLinkDirectory);
      if (!dir.Exists)
      {
        dir.Create();
        dir.Refresh();
      }

      var file = Path.Combine(AppDataLinkDirectory, vm.Name + ".ini");
      Logger.InfoFormat("Persist generic classification model metadata to {0}", file);
      using var writer = new IniStreamWriter(file);
      var entry = new IniEntry("ModelFile", vm._model.ModelFile);
      writer.WriteEntry(entry);
    }

    public GenericClassificationModelViewModel(GenericClassificationModel model, Func<string, IEnumerable<string>> getActiveCloudNamesFunc)
    {
      _model = model;
      // Class id 0 is left out, and only ids above 1 get a default color. So ids 0, 1 and 5 give
      // two classes, and only class 5 is colored.
      Classes = model.DefinedClasses
        .Where(w => w.ClassId != 0)
        .Select(c =>
        {
          var haveDefaultColor = (c.ClassId > 1);
          return new ClassificationClassViewModel((ECognitionClass) c.ClassId, haveDefaultColor, c.Name, getActiveCloudNamesFunc);
        })
        .ToArray();
    }

    public string Name => _model.Name;

    public ClassificationClassViewModel[] Classes { get; }

    public bool CanExecute => _model.IsValid && Classes.Length > 0;

    /// <summary>
    /// The tracks are not passed on; the generic job gets only the engine, database, input cloud
    /// and model.
    /// </summary>
    public ClassificationJobBase CreateClassificationJob(ECognitionApiWrapper eCogInstance, Database db, Cloud inputCloud, Brimeto.Rw.Core.Track.BSplineTrack[] tracks)
    {
      return new GenericClassificationJob(eCogInstance, db, inputCloud, _model);
    }
  }
}
