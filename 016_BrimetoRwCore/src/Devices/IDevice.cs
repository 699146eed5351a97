/*
 * Marker of a modelled measuring device (trolley, prism, tribrach, scanner, ...), the common base
 * of IPickUpee and IPickUper.
 */
namespace Brimeto.Rw.Core.Devices
{
    public interface IDevice
    {
    }
}
