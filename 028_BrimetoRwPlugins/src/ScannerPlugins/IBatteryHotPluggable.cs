/*
 * Contracts for battery hot-swap on a scanner, plus metadata shapes for scanner-control and
 * scan-reader exports. Hot-swap takes two calls. TryRequestHotPlug moves Status toward
 * ReadyForBatterySwap. After the swap, BeginRestoreDefaultStatus brings it back to
 * DefaultStatusHotPlugNotAllowed.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    /// <summary>
    /// Ready and Default are the states the two hot-swap calls lead to. Default, being first, is
    /// also the enum's zero value.
    /// </summary>
    public enum BatteryHotPlugStatus
    {
        DefaultStatusHotPlugNotAllowed,
        PreparingForBatterySwap,
        ReadyForBatterySwap,
        RestoringDefaultStatus
    }

    [InheritedExport]
    public interface IBatteryHotPluggable
    {
        BatteryHotPlugStatus Status { get; }

        /// <summary>
        /// Phase 1
        /// Requests battery hot-plugging to begin.  The battery can be removed soon after the scanner status 
        /// changes to <see cref="BatteryHotPlugStatus.ReadyForBatterySwap"/>.
        /// </summary>
        /// <returns>False if the active battery cannot be removed now.</returns>
        bool TryRequestHotPlug();
        
        /// <summary>
        /// Phase 2
        /// Asynchronously restores the default operational state, scanner changes to <see cref="BatteryHotPlugStatus.DefaultStatusHotPlugNotAllowed"/> 
        /// after operations completed.  
        /// </summary>
        void BeginRestoreDefaultStatus();
    }

    [ExportMetadata("MinimumApiVersion", 1)]
    public interface IScanControlMetadata
    {
        Core.Devices.Scanners.ScannerType Type { get; }
    }

    /// <summary>
    /// Unlike the control metadata, reader metadata adds a file extension and a directory depth
    /// alongside the scanner type.
    /// </summary>
    [ExportMetadata("MinimumApiVersion", 1)]
    public interface IScanReaderMetadata
    {
        Core.Devices.Scanners.ScannerType Type { get; }

        string FileExtension { get; }

        int DirectoryDepth { get; }
    }
}
