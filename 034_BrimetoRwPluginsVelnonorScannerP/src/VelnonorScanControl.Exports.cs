/*
 * Exports two IScanControl variants for composition. They differ only in scanner type, offered
 * default connection string and scanner centre, which in both is an offset along z alone: 0.2042
 * for the Xchange type and 0.1957 for Photon XReg. Everything else comes from VelnonorScanControl.
 */
using System.ComponentModel.Composition;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Plugins.MetadataAttributes;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
	[Export(typeof (IScanControl))]
	[ScanControlMetadata(ScannerType.VELNONOR_Freestyle_Xchange)]
	public class VelnonorSScanControl : VelnonorScanControl
	{
		public override string DefaultConnectionInformation
		{
			// Velnonor XChange module connection IP number = 192.168.43.1
			get { return "192.168.43.1"; }
		}

		public override Point3D ScannerCenter
		{
			get { return new Point3D(0, 0, 0.2042); }
		}

		public override ScannerType Type
		{
			get { return ScannerType.VELNONOR_Freestyle_Xchange; }
		}
	}

	[Export(typeof (IScanControl))]
	[ScanControlMetadata(ScannerType.VELNONOR_Photon_XReg)]
	public class VelnonorXScanControl : VelnonorScanControl
	{
		public override string DefaultConnectionInformation
		{
			// Velnonor XChange module connection IP number = 192.168.111.2
			get { return "192.168.111.2"; }
		}

		public override Point3D ScannerCenter
		{
			get { return new Point3D(0, 0, 0.1957); }
		}

		public override ScannerType Type
		{
			get { return ScannerType.VELNONOR_Photon_XReg; }
		}
	}
}
