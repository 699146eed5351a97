/*
 * Adds an external model: the user picks an .onnx file, which is loaded, checked, added to the
 * tool, selected and then persisted so it is listed again later. Persisting comes last, so a
 * cancelled dialog or an invalid model writes nothing to disk.
 */
using System;
using Brimeto.Rw.Wpf.Core.Commands;
using Eco = Brimeto.Rw.eCognition;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands
{
  class AddExternalClassificationModelCommand : CommandBase
  {
    private readonly ClassificationTool _tool;

    public AddExternalClassificationModelCommand(ClassificationTool tool)
    {
      _tool = tool ?? throw new ArgumentNullException(nameof(tool));
      // The engine is set during activation, which ends by clearing IsBusy.
      ListenOn(tool, t => t.IsBusy);
    }

    /// <summary>
    /// Enabled only when the tool's ECogInstance exists, because loading the model needs it; the
    /// tool creates it only when the engine is installed.
    /// </summary>
    public override bool CanExecute(object? parameter) => _tool.ECogInstance != null;

    protected override void DoExecute(object? parameter)
    {
      if (!Wpf.Core.Dialogs.OpenFile(
        "Classification model|*.onnx",
        out var path,
        Eco.Generic.GenericClassificationModel.DefaultTbcDirectory))
        return;

      Logger.InfoFormat("Check custom model: {0}", path);
      var model = Eco.Generic.GenericClassificationModel.Load(_tool.ECogInstance, path);
      if (!model.IsValid)
      {
        var msg = $"Invalid model: {model}";
        Logger.Error(msg);
        throw new ApplicationException(msg);
      }

      var modelVm = _tool.AddGenericModel(model);
      _tool.SelectedModel = modelVm;
      Models.GenericClassificationModelViewModel.PersistNewModel(modelVm);
    }
  }
}
