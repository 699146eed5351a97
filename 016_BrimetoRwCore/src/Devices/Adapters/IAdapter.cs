/*
 * A height adapter between two devices (e.g. between trolley and tribrach, or under a prism): it
 * sits on its own pick-up point and offers one connector, its extension, shifted by Dq and Dh.
 */
namespace Brimeto.Rw.Core.Devices.Adapters
{
    public interface IAdapter : IPickUpee, IPickUper
    {
        double Dq { get; set; }

        double Dh { get; set; }

        PickUpPoint PupExtension { get; }
    }
}
