namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;
/// <summary>
/// Represents a coordinate reference system.
/// </summary>
public class Crs
{
    /// <summary>
    /// The format in which the coordinate reference system is specified
    /// </summary>
    public string? Format { get; set; }

    /// <summary>
    /// The textual represenation of the coordinate reference system.
    /// </summary>
    public string? Text { get; set; }
}
