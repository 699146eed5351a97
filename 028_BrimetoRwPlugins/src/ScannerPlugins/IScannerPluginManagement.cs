/*
 * Base contract every scanner plugin extends. It names the scanner type, reports and installs its
 * dependencies, and is IDisposable, so owners must dispose each plugin.
 */
using System.ComponentModel.Composition;
using System;
using Brimeto.Rw.Core.Devices.Scanners;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    [InheritedExport]
    public interface IScannerPluginManagement : IDisposable
    {
        ScannerType Type { get; }

        /// <summary>
        /// Install reports failure through its bool result, while EnsureProperlyInstalled throws,
        /// for callers that cannot go on without dependencies.
        /// </summary>
        bool IsProperlyInstalled { get; }

        string InstalledVersion { get; }

        /// <summary>
        /// Install the dependecies of the plugin.
        /// </summary>
        /// <returns>If the install was successful</returns>
        bool Install();

        /// <summary>
        /// Ensure đependencies are installed
        /// </summary>
        /// <exception cref="Brimeto.Rw.Plugins.PluginException">If required components are not properly installed.</exception>
        void EnsureProperlyInstalled();
    }
}
