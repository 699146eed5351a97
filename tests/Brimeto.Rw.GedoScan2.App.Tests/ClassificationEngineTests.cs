using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.eCognition.Engine;
using Brimeto.eCognition.Engine.Tests;
using Brimeto.Rw.eCognition;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    // The classification tool's engine in the program's folder: the engine and kernel32 stand-ins
    // beside the program, the engine and its rule sets in eCogEngine/.
    public class ClassificationEngineTests
    {
        [Fact]
        public async Task The_engine_loads_up_to_its_licence_refusal_and_behind_it_classifies_a_cloud()
        {
            Assert.True(ECognition.IsInstalled());
            await Assert.ThrowsAsync<ECognitionException>(ECognition.InitializeAsync);
            // The refused wrapper's finalizer closes the engine's project: let it run now.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            var dir = Directory.CreateTempSubdirectory("ecog").FullName;
            var (db, cloud) = EngineBehindLicence.Cloud(dir, Enumerable.Range(0, 20).Select(i => (0.1 * i, 0.0, 0.05 * (i % 10))));
            using (ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper())
            {
                wrapper.AddPointCloud(db, new[] { cloud }, "Layer 1");
                wrapper.CreateProject();
                wrapper.LoadRuleSet(Path.Combine(EngineBehindLicence.EngineDir, "rulesets", "BrimetoRails", "BrimetoRails.dcp"));
                wrapper.Analyze("Classification");

                Assert.Equal(20, Enumerable.Range(0, wrapper.GetPointCloudNumberOfClasses("Layer 1"))
                    .Sum(i => wrapper.GetPointCloudClassSdeHandle("Layer 1", i).PointCount));
            }
            db.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
