/*
 * Classifies one input cloud with an external model: the engine's point-cloud model rule set gets
 * the model file through a rule-set variable, the cloud goes onto the classification layer, and
 * the per-class clouds are read back after the analysis, as for the rail job.
 */
using System.Collections.Generic;
using Brimeto.eCognition.Engine;
using Brimeto.Sde;

namespace Brimeto.Rw.eCognition.Generic;

public sealed class GenericClassificationJob : ClassificationJobBase
{
    /// <summary>Rule set of the engine installation that applies a point-cloud model.</summary>
    internal const string RuleSet = "rulesets\\Generic\\PointCloudModel.dcp";

    internal const string ModelFileVariable = "var_ModelFile";

    public GenericClassificationJob(ECognitionApiWrapper eCogApi, Database sdeDb, Cloud inputCloud, GenericClassificationModel model)
        : base(eCogApi, sdeDb, inputCloud)
    {
        Model = model ?? throw new ArgumentNullException(nameof(model));
    }

    public GenericClassificationModel Model { get; }

    protected override string ClassificationLayer => "Layer 1";

    /// <summary>
    /// Returns null only when the analysis is cancelled.
    /// </summary>
    public override async Task<ClassificationResult?> RunAsync(IProgress<int> progressCallback, Action<string> logAction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(progressCallback);
        ArgumentNullException.ThrowIfNull(logAction);

        logAction($"Classification with model {Model.Name} and eCog v{Version}");
        progressCallback.Report(0);

        string rulesetFile = Path.Combine(ECognition.GetECogLocation(), RuleSet);
        logAction("Loading rule set " + rulesetFile + " ...");
        ECogApi.LoadRuleSet(rulesetFile);
        ECogApi.SetRuleSetVariable(ModelFileVariable, Model.ModelFile);

        long numPoints = InputCloud.PointCount;
        logAction($"Prepare classification job on {numPoints} points...");
        ECogApi.AddPointCloud(SdeDb, new List<Cloud>(1) { InputCloud }, ClassificationLayer);
        ECogApi.CreateProject();

        try
        {
            await ECogApi.AnalyzeAsync("Classification", "ProgressBar", progressCallback, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            logAction("classification cancelled");
            return null;
        }

        Dictionary<ECognitionClass, Cloud> classificationResults = GetClassificationResults(logAction);
        logAction("Classification completed.");
        return new ClassificationResult(numPoints, classificationResults);
    }
}
