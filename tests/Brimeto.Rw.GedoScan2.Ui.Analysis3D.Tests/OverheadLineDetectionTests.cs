using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The detection settings: a direction's distance limit switched on and off again.
    /// </summary>
    public class OverheadLineDetectionTests
    {
        [Fact]
        public void SwitchingALimitOffLeavesValidSettings()
        {
            var detection = new OverheadLineDetectionViewModel();

            detection.SetForwardLimit = true;
            Assert.Equal(100, detection.DistanceForward);
            Assert.False(detection.HasErrors);

            // Off writes 0, which the detector reads as no limit.
            detection.SetForwardLimit = false;
            detection.SetBackwardsLimit = true;
            detection.SetBackwardsLimit = false;

            Assert.Equal(0, detection.DistanceForward);
            Assert.Equal(0, detection.DistanceBackward);
            Assert.False(detection.HasErrors);
            Assert.True(new OverheadLineDetectionValidator().Validate(detection).IsValid);
        }
    }
}
