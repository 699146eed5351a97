/*
 * Contract for a scanner unit holding several scanner devices, each known by an integer id.
 * Connected ids, the status map and the user-configured ids are separate views that need not
 * agree. A configured id can therefore map to Unknown when its device does not answer. The
 * configuredDevicesOnly flag limits the map to ids from ConfiguredDeviceIds.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface IMultiScannerDevice
    {
        int NumberOfDevices { get; }
        
        /// <summary>
        /// Ids of devices connected now. These may differ both from ConfiguredDeviceIds and from
        /// the keys of the status map.
        /// </summary>
        int[] GetConnectedDeviceIds();
        /// <summary>
        /// Integer key describes a scannerID as is packaged into the scan data.  Presumably zero and one.  However if the hardware
        /// is currently configured as slave then the ID will potentially be something other than zero (for instance 8).
        /// Things are tested with default scanner IDs.  Production hardware software versions that will support non-default IDs
        /// are not currently available as of this writing - April 22 2019.  Examples of ScannerStatusMap:
        /// 
        /// - Master configured, Both scanners connected and they both respond:
        /// [0:Ready, 1:Ready]
        /// 
        /// - Only one scanner is connected.
        /// [0:Unknown, 1:Ready]
        /// 
        /// - Master col.exe restarted, Slave not restarted, no radio or Enerdrive module is connected (battery hot-plug situation).
        /// [0:Unkonwn, 1:Unknown]
        /// 
        /// </summary>
        IReadOnlyDictionary<int, ScannerState> GetStatusMap(bool configuredDevicesOnly);

        /// <summary>
        /// The user intent is to record with these IDs.  The IDs that come from hardware are sent TO this function at runtime as configuration.
        /// This is NOT reflective of which scanners are RIGHT NOW recording.  This is NOT raw data from a status reply.
        /// </summary>
        int[] ConfiguredDeviceIds { get; set; }
    }
}
