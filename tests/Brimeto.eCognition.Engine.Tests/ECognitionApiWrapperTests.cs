using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Brimeto.eCognition.Engine.Tests;

// The stand-in engine keeps one state per process, so these tests run one after another in one class.
public sealed class ECognitionApiWrapperTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ecog-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void StartUpWithoutLicenceIsRefusedWithTheEngineText()
    {
        string log = Path.Combine(_dir, "ecog.log");

        var ex = Assert.Throws<ECognitionException>(() => new ECognitionApiWrapper(EngineBehindLicence.EngineDir, log, null));

        Assert.Contains("Licence", ex.Message);
        Assert.Throws<DirectoryNotFoundException>(() => new ECognitionApiWrapper(Path.Combine(_dir, "none"), log, null));
        // The refused wrappers' finalizers close the engine's project: let them run now, not
        // during a later test.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    [Fact]
    public void RuleSetAnalysisGivesEachPointOfACloudAClass()
    {
        var points = Enumerable.Range(0, 30).Select(i => (X: 0.1 * i, Y: 0.0, Z: 0.05 * (i % 10)));
        var (db, cloud) = EngineBehindLicence.Cloud(_dir, points);
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();

        wrapper.AddPointCloud(db, new[] { cloud }, "Layer 1");
        wrapper.CreateProject();
        wrapper.LoadRuleSet(Path.Combine(EngineBehindLicence.EngineDir, "rulesets", "BrimetoRails", "BrimetoRails.dcp"));
        wrapper.Analyze("Classification");

        int classes = wrapper.GetPointCloudNumberOfClasses("Layer 1");
        long classified = Enumerable.Range(0, classes)
            .Sum(i => wrapper.GetPointCloudClassSdeHandle("Layer 1", i).PointCount);
        Assert.Equal(30, classified);
        Assert.Equal(100, wrapper.GetRuleSetVariable_Double("ProgressBar"));
        db.Dispose();
    }

    [Fact]
    public void FailingEngineCallsSurfaceWithTheEngineErrorText()
    {
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();
        wrapper.CreateProject();

        var ex = Assert.Throws<ECognitionException>(() => wrapper.GetRuleSetVariable_Double("var_Missing"));
        Assert.Equal("Variable var_Missing does not exist", ex.Message);
        ex = Assert.Throws<ECognitionException>(() => wrapper.LoadRuleSet(Path.Combine(_dir, "none.dcp")));
        Assert.StartsWith("Cannot open rule set", ex.Message);
    }

    [Fact]
    public void VectorLayerKeepsItsLinesAndAttributes()
    {
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();
        wrapper.CreateProject();
        IVectorLayer created = wrapper.CreateVectorLayer("Lines", VectorType.Line3D);
        created.AddAttributeDefinition("Name", AttributeType.String);
        created.AddVector(new[] { new ECogPoint { X = 1, Y = 2, Z = 3 }, new ECogPoint { X = 4, Y = 5, Z = 6 } }, null,
            new[] { new DblOrStrAttrVal { strVal = "track", type = AttributeType.String } });

        IVectorLayer layer = wrapper.GetVectorLayer("Lines");
        Assert.Equal(1, layer.GetVectorCount());
        var line = Assert.IsAssignableFrom<IVectorLine>(layer.GetVector(0));
        Assert.Equal("track", line.GetAttributeText(0));
        Assert.Equal(new[] { 3.0, 6.0 }, line.GetPoints().Select(p => p.Z));
        Assert.Throws<ECognitionException>(() => created.AddVector(new[] { new ECogPoint() }, null, null));
    }
}
