/*
 * Interfaces for devices that connect to one another: an IPickUpee carries a single settable
 * pick-up point, and an IPickUper exposes a collection of connector points that other devices
 * attach to.
 */
using System.Collections.Generic;

using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Units;


namespace Brimeto.Rw.Core.Devices
{	
	/// <summary>
	/// Represents a device that can be plugged into another device, the "pick up er" (p.e. prisms, gps etc. into the tribach). 
	/// </summary>
	public interface IPickUpee : IDevice
	{
		/// <summary>
		/// A pickup point to connect this object to another device.
		/// </summary>
		PickUpPoint PickUpPoint { get; set; }
	}
	
	public interface IPickUper : IDevice
	{
		/// <summary>
		/// Get the pick up point locations of this device.
		/// </summary>
		ICollection<PickUpPoint> Connectors { get; }
	}
}
