/*
 * Drives one engine wrapper through a classification and collects the per-class point clouds it
 * produces. The constructor checks the wrapper, database and input cloud, and reads the engine
 * version once so derived jobs can log it. A derived RunAsync loads its rule set and runs the
 * analysis, then calls GetClassificationResults, which reads classes back from the layer named by
 * ClassificationLayer. Disposing the job closes the wrapper's project but never disposes the
 * wrapper itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Brimeto.eCognition.Engine;
using Brimeto.Sde;

namespace Brimeto.Rw.eCognition;

/// <summary>
/// Configures and runs a Brimeto.Rw.eCognition classification job run.
/// </summary>
public abstract class ClassificationJobBase : IDisposable
{
    protected readonly ECognitionApiWrapper ECogApi;

    protected abstract string ClassificationLayer { get; }

    public abstract Task<ClassificationResult?> RunAsync(IProgress<int> progressCallback, Action<string> logAction, CancellationToken ct);
    
    protected ClassificationJobBase(ECognitionApiWrapper eCogApi, Database sdeDb, Cloud inputCloud)
    {
        ECogApi = eCogApi ?? throw new ArgumentNullException(nameof(eCogApi));
        // A disposed wrapper is rejected up front, since reading Version below and every later
        // call go through it.
        if (eCogApi.IsDisposed) throw new InvalidOperationException();

        // Uses the same path that ECognition.InitializeAsync writes to; the FileInfo is created
        // even when no such file exists.
        ForeverLockedLogFile = new FileInfo(ECognition.LogFileLocation);

        SdeDb = sdeDb ?? throw new ArgumentNullException(nameof(sdeDb));
        InputCloud = inputCloud ?? throw new ArgumentNullException(nameof(inputCloud));
        // Empty input is refused here, so the result percentages never divide by a zero count when
        // a job passes InputCloud's point count.
        if (inputCloud.PointCount <= 0) throw new ArgumentException("Empty point cloud cannot be classified");

        Version = ECogApi.Version();
    }

    public string Version { get; }
    
    public FileInfo ForeverLockedLogFile { get; }

    public Database SdeDb { get; }

    public Cloud InputCloud { get; }

    /// <summary>
    /// Walks the engine's classes by index on ClassificationLayer, so it is only meaningful after
    /// analysis. Undefined classes are skipped without fetching a cloud. Classes with points become
    /// entries, and an empty class cloud is logged and then disposed, so the caller owns only the
    /// returned clouds. Dictionary.Add throws if two indices report the same class.
    /// </summary>
    protected Dictionary<ECognitionClass, Cloud> GetClassificationResults(Action<string> logAction)
    {
        Dictionary<ECognitionClass, Cloud> classificationResults = new();
        int numClasses = ECogApi.GetPointCloudNumberOfClasses(ClassificationLayer);
        for (int classIndex = 0; classIndex < numClasses; classIndex++)
        {
            ECognitionClass cognitionClass = (ECognitionClass)ECogApi.GetPointCloudClass(ClassificationLayer, classIndex);
            if (cognitionClass is ECognitionClass.Undefined)
            {
                continue;
            }

            Cloud classCloud = ECogApi.GetPointCloudClassSdeHandle(ClassificationLayer, classIndex, takeCloudOwnership: false);
            long numPointsInThisClass = classCloud.PointCount;

            logAction($" * class {cognitionClass} with {numPointsInThisClass} points");

            if (classCloud.PointCount > 0)
            {
                classificationResults.Add(cognitionClass, classCloud);
            }
            else
            {
                classCloud.Dispose();
            }
        }

        return classificationResults;
    }

    protected virtual void Dispose(bool disposing)
    {
        // Returns early on the finalizer path, and when the wrapper is already disposed, so
        // CloseProject is never called on a disposed wrapper.
        if (!disposing || ECogApi.IsDisposed)
            return;

        ECogApi.CloseProject();
    }

    /// <summary>
    /// Hint: this closes the project of the underlying <see cref="ECognitionApiWrapper"/>
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
