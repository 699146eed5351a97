/*
 * The scan settings of the VELNONOR scanner as the plug-in's qualities and the ini file give them.
 * The numbers are the SDK's values: the resolution and scan rate divisors themselves and the noise
 * compression factor 1, 2 or 4 per axis.
 */
namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
    public enum VelnonorScanResolution
    {
        Res_Unknown = 0,
        SR_1 = 1,
        SR_2 = 2,
        SR_4 = 4,
        SR_5 = 5,
        SR_8 = 8,
        SR_10 = 10,
        SR_16 = 16,
        SR_20 = 20,
        SR_32 = 32,
    }

    public enum VelnonorScanRate
    {
        SR_Unknown = 0,
        SR_1 = 1,
        SR_2 = 2,
        SR_4 = 4,
        SR_8 = 8,
    }

    public enum VelnonorNoiseCompression
    {
        NC_Unknown = 0,
        NoCompression = 1,
        CompressBy4 = 2,
        CompressBy16 = 4,
    }
}
