/*
 * Minimal view of an MSFT_Disk entry: disk number, bus type code and friendly name.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

#pragma warning disable CA1040
public interface IMsftDisk
#pragma warning restore CA1040
{
    int Number { get; }
    int BusType { get; }
    string FriendlyName { get; }
}
