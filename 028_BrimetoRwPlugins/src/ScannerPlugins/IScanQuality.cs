/*
 * One quality preset from IScanControl.AvailableQualities, which SetQuality and
 * EstimateMaximumScanDuration take back.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface IScanQuality
    {
        string LocalizationXPath { get; }
        double PointDistance { get; }
        double RotationFrequency { get; }
        double MovementSpeed { get; }
        string TechnicalName { get; }
    }
}
