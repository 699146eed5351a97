namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model;

/// <summary>
/// Represents a link with an href.
/// </summary>
public class Link
{
	/// <summary>
	/// Gets or sets the href.
	/// </summary>
	public string? Href { get; set; }
}
