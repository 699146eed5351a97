/*
 * Settings for detecting a track from its rails: rail geometry, inclination, reference gauge,
 * visible part, base cant, step size and whether detection is automatic.
 */
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection
{
    public interface ITrackDetectorSettings
    {
        bool AutomaticDetection { get; set; }
        /// <summary>
        /// This is read-only, unlike every other setting here, so callers cannot change it through
        /// this interface.
        /// </summary>
        double AutomationThreshold { get; }
        double BaseCant { get; set; }
        RailGeometry RailGeometry { get; set; }
        RailInclinationRatio RailInclinationRatio { get; set; }
        double ReferenceGauge { get; set; }
        double StepSize { get; set; }
        VisibleRailPart VisiblePart { get; set; }
    }
}
