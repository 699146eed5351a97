/*
 * Page position and size; size defaults to 100, index to zero.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model;

public class Pagination
{
	public int PageIndex { get; set; }
	public int PageSize { get; set; } = 100;
}
