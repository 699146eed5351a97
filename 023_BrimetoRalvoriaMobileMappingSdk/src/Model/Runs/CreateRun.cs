using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Configuration for creating a run.
/// </summary>
public class CreateRun : RunBase
{
    /// <summary>
    /// The run's coordinate reference system
    /// </summary>
    public Crs? Crs { get; set; }
}
