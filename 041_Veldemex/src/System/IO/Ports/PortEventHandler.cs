using System;

namespace System.IO.Ports
{
	/// <summary>
	/// Delegate handler for port event
	/// </summary>
	public delegate void PortEventHandler(string msg);

}
