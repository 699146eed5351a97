/*
 * Unit labels for progress counts: bytes for data volume and files for item counts.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record ProgressUnitTypes
{
  public static string Bytes => "bytes";

  /// <summary>
  /// Gets the unit type for file counts.
  /// </summary>
  public static string Files => "files";
}
