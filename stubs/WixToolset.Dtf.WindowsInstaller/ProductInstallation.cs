/*
 * Stand-in for WixToolset.Dtf.WindowsInstaller.ProductInstallation (the package is not served):
 * a product known to Windows Installer. This machine has no Windows Installer database, so
 * AllProducts lists no product.
 */
using System.Collections.Generic;
using System.Linq;

namespace WixToolset.Dtf.WindowsInstaller
{
    public class ProductInstallation
    {
        public static IEnumerable<ProductInstallation> AllProducts => Enumerable.Empty<ProductInstallation>();

        public string ProductName { get; }

        public bool IsInstalled { get; }
    }
}
