/*
 * Charge levels for a device with several batteries, one array element per battery.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface IMultiBattery
    {
        double[] BatteryLevels { get; }
    }
}
