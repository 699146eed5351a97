/*
 * Converts a sensor value in both directions between its raw form and its typed value.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    public interface ISensor<TRaw, TValue>
    {
        TValue FromRaw(TRaw rawValue);
        TRaw ToRaw(TValue value);
    }
}
