/*
 * An external point-cloud classification model (an .onnx file picked by the user), read through
 * the engine: whether its files are present and which classes it defines. The classification tool
 * lists these models and hands one to a GenericClassificationJob.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.eCognition.Engine;

namespace Brimeto.Rw.eCognition.Generic;

public sealed class GenericClassificationModel
{
    /// <summary>
    /// Folder the model file dialog opens first: the models folder of the engine installation.
    /// </summary>
    public static string DefaultTbcDirectory => Path.Combine(ECognition.GetECogLocation(), "models");

    private GenericClassificationModel(string modelFile, PointCloudModelState state, IReadOnlyList<GenericClassificationModelClass> definedClasses)
    {
        ModelFile = modelFile;
        State = state;
        DefinedClasses = definedClasses;
    }

    /// <summary>
    /// Asks the engine for the model's state and, when its files are present, for its classes.
    /// </summary>
    public static GenericClassificationModel Load(ECognitionApiWrapper eCogApi, string modelFile)
    {
        ArgumentNullException.ThrowIfNull(eCogApi);
        ArgumentNullException.ThrowIfNull(modelFile);
        PointCloudClassificationModel model = eCogApi.GetPointCloudClassificationModel(modelFile);
        PointCloudModelState state = model.GetState();
        GenericClassificationModelClass[] classes = state == PointCloudModelState.Valid
            ? model.GetClassList().Select(c => new GenericClassificationModelClass(c.Item2, c.Item1)).ToArray()
            : Array.Empty<GenericClassificationModelClass>();
        return new GenericClassificationModel(modelFile, state, classes);
    }

    public string ModelFile { get; }

    public string Name => Path.GetFileNameWithoutExtension(ModelFile);

    public PointCloudModelState State { get; }

    public IReadOnlyList<GenericClassificationModelClass> DefinedClasses { get; }

    public bool IsValid => State == PointCloudModelState.Valid && DefinedClasses.Count > 0;

    public override string ToString() => $"{Name} ({State}, {DefinedClasses.Count} classes) {ModelFile}";
}

/// <summary>A class of a model: the id its points get and its name.</summary>
public sealed record GenericClassificationModelClass(int ClassId, string Name);
