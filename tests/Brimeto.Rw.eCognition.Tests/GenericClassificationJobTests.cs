/*
 * Runs a GenericClassificationModel through a GenericClassificationJob on a small track bed and
 * checks the point count of each class. A second test checks that a missing model file gives an
 * invalid model instead of an exception. The engine comes from EngineBehindLicence. The assembly
 * attribute below applies to every test class in this assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.eCognition.Engine;
using Brimeto.eCognition.Engine.Tests;
using Brimeto.Rw.eCognition.Generic;
using Xunit;

// The stand-in engine keeps one state per process, so its test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.Rw.eCognition.Tests;

public sealed class GenericClassificationJobTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ecog-generic-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Ballast, sleepers 0.25 m and rails 0.5 m above it.</summary>
    private static IEnumerable<(double X, double Y, double Z)> TrackBed()
    {
        // There are 40 ballast points in two rows at z = -0.5, 10 sleeper points at z = -0.25 and
        // 6 rail points alternating between x = ±0.7175 at z = 0, so 56 points in all, the counts
        // asserted below.
        for (int i = 0; i < 20; i++)
        {
            yield return (-1.0 + 0.1 * i, 1.0, -0.5);
            yield return (-1.0 + 0.1 * i, 2.0, -0.5);
        }
        for (int i = 0; i < 10; i++)
            yield return (-0.5 + 0.1 * i, 1.5, -0.25);
        for (int i = 0; i < 6; i++)
            yield return (0.7175 * (i % 2 == 0 ? 1 : -1), 1.0 + 0.2 * i, 0.0);
    }

    [Fact]
    public async Task AModelClassifiesTheCloudIntoItsClassClouds()
    {
        string modelFile = Path.Combine(_dir, "trackbed.onnx");
        // The model file lists one class id and name per line. The test expects ids 0 to 3 and a
        // model named after the file without its extension.
        File.WriteAllLines(modelFile, new[] { "0 Unclassified", "1 Ballast", "2 Rails", "3 Sleeper" });
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();
        var model = GenericClassificationModel.Load(wrapper, modelFile);
        Assert.True(model.IsValid);
        Assert.Equal("trackbed", model.Name);
        Assert.Equal(new[] { 0, 1, 2, 3 }, model.DefinedClasses.Select(c => c.ClassId));

        var (db, cloud) = EngineBehindLicence.Cloud(_dir, TrackBed());
        var log = new List<string>();
        using (var job = new GenericClassificationJob(wrapper, db, cloud, model))
        {
            ClassificationResult result = (await job.RunAsync(new Progress<int>(), log.Add, CancellationToken.None))!;

            Assert.Equal(56, result.OriginalCloudPointCount);
            // Unclassified is defined but gets no points, so only the three classes with points
            // appear, with the 40, 6 and 10 points from TrackBed.
            Assert.Equal(new[] { (ECognitionClass.Ballast, 40L), (ECognitionClass.Rails, 6L), (ECognitionClass.Sleeper, 10L) },
                result.ClassificationResults.OrderBy(r => r.Key).Select(r => (r.Key, r.Value.PointCount)));
        }
        // The database is disposed only after the job's using block has ended.
        db.Dispose();
    }

    [Fact]
    public void AMissingModelFileGivesAnInvalidModelWithoutClasses()
    {
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();

        // Load does not throw for a missing file; the returned model reports the state instead.
        var model = GenericClassificationModel.Load(wrapper, Path.Combine(_dir, "missing.onnx"));

        Assert.False(model.IsValid);
        Assert.Equal(PointCloudModelState.ModelFilesMissing, model.State);
        Assert.Empty(model.DefinedClasses);
    }
}
