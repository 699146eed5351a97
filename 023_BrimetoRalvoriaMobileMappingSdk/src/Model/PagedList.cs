namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model;

/// <summary>
/// Information about a paginated list.
/// </summary>
public class PagedList<T> where T : class
{
	/// <summary>
	/// Gets the items.
	/// </summary>
	public T[] Items { get; set; } = [];

	/// <summary>
	/// Gets the page index.
	/// </summary>
	public int PageIndex { get; set; }

	/// <summary>
	/// Gets the total items.
	/// </summary>
	public int TotalItems { get; set; }

	/// <summary>
	/// Gets the page links.
	/// </summary>
	public PageLinks? Links { get; set; }
}
