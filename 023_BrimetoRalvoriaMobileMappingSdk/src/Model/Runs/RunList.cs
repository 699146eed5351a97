/*
 * Holds only a Pagination, created up front at index 0, size 100.
 */
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// A list of runs.
/// </summary>
public class RunList
{
	public Pagination Pagination { get; set; } = new Pagination();
}
