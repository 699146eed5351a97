/*
 * How far platform sampling is automated; Manual is zero, the default value.
 */
namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
    public enum PlatformSamplingMode
    {
        Manual,
        SemiAutomatic,
        Automatic,
        Continuous,
        Station,
        // other spellings used by callers
        NoPointsInterval = Manual,
        Auto = Automatic,
        AutomaticSampling = Automatic
    }
}
