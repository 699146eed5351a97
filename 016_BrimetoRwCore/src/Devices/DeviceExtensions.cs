/*
 * Collects every device reachable from a starting device through pick-up links, in both
 * directions, and yields those of a requested type. The work list doubles as a breadth-first
 * queue. Each device is inspected once, and its linked parent and children are appended unless
 * already present, so cycles in the links still end the search. Because the method is an iterator,
 * the whole traversal runs at the first MoveNext, not at the call.
 */
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Devices
{
  public static class DeviceExtensions
  {
    /// <summary>
    /// Searches through all ancestors and successors of a device for a specific device type
    /// </summary>
    /// <typeparam name="T">The device type to search for.</typeparam>
    /// <param name="device">The device to start the search from.</param>
    /// <returns>All related devices of the given type, including the device itself.</returns>
    public static IEnumerable<T> FindDevicesByType<T>(this IDevice device) where T : class, IDevice
    {
      // The start device is listed first, so it is also yielded when it matches T. A null start
      // yields nothing.
      List<IDevice> relatedDevices = new List<IDevice>();
      relatedDevices.Add(device);

      // The bound is re-read on each pass because the list grows during the loop. Contains is a
      // linear scan, so the search is quadratic in the number of devices.
      for (int index = 0; index < relatedDevices.Count; index++)
      {
        IDevice relatedDevice = relatedDevices[index];

        IPickUper pickUper = relatedDevice as IPickUper;
        IPickUpee pickUpee = relatedDevice as IPickUpee;

        if ((pickUpee != null) && (pickUpee.PickUpPoint != null))
        {
          // Linked objects are cast to IDevice, so a link to an object that does not implement it
          // throws InvalidCastException.
          if ((pickUpee.PickUpPoint.PickUpee != null) && !relatedDevices.Contains((IDevice)pickUpee.PickUpPoint.PickUpee))
          {
            relatedDevices.Add((IDevice)pickUpee.PickUpPoint.PickUpee);
          }
          if ((pickUpee.PickUpPoint.PickUper != null) && !relatedDevices.Contains((IDevice)pickUpee.PickUpPoint.PickUper))
          {
            relatedDevices.Add((IDevice)pickUpee.PickUpPoint.PickUper);
          }
        }

        if (pickUper != null)
        {
          foreach (PickUpPoint pickUpPoint in pickUper.Connectors)
          {
            if ((pickUpPoint.PickUpee != null) && !relatedDevices.Contains(pickUpPoint.PickUpee))
            {
              relatedDevices.Add(pickUpPoint.PickUpee);
            }
            if ((pickUpPoint.PickUper != null) && !relatedDevices.Contains(pickUpPoint.PickUper))
            {
              relatedDevices.Add(pickUpPoint.PickUper);
            }
          }
        }
      }

      foreach (IDevice relatedDevice in relatedDevices)
      {
        T typedDevice = relatedDevice as T;
        if (typedDevice != null)
        {
          yield return typedDevice;
        }
      }
    }

  }
}
