/*
 * Plain settable data for one disk: its number, a bus type code and a friendly name that defaults
 * to empty.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class MsftDisk : IMsftDisk
{
  public int Number { get; set; }

  public int BusType { get; set; }

  public string FriendlyName { get; set; } = string.Empty;
}
