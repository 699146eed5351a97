using System.ComponentModel.DataAnnotations;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Base payload for use in run requests.
/// </summary>
public class RunBase
{
    /// <summary>
    /// The name of the run (must be unique within its mission).
    /// </summary>
    public string Name { get; set; } = null!;
    
    /// <summary>
    /// The length of the run.
    /// </summary>
    public int Length { get; set; }
    
    /// <summary>
    /// The start time of the run.
    /// </summary>
    public DateTime StartAt { get; set; }
    
    /// <summary>
    /// The end time of the run.
    /// </summary>
    public DateTime EndAt { get; set; }
    
    /// <summary>
    /// The start station of the run.
    /// </summary>
    public double StartStation { get; set; }

	/// <summary>
	/// The end station of the run.
	/// </summary>
	public double EndStation { get; set; }
}
