namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model;

/// <summary>
/// Page Links
/// </summary>
public class PageLinks
{
    /// <summary>
    /// "self" link.
    /// The href shall be the URI for the list resource being retrieved.
    /// </summary>
    public Link? Self { get; set; }

    /// <summary>
    /// "first" link.
    /// The href shall be the URI for the list resource with the value
    /// for pageIndex in the query being 0.
    /// </summary>
    public Link? First { get; set; }

    /// <summary>
    /// "prev" link.
    /// The href shall be the URI for the list resource with the value
    /// for pageIndex in the query being the current pageIndex minus 1.
    /// </summary>
    public Link? Prev { get; set; }

    /// <summary>
    /// "next" link.
    /// The href shall be the URI for the list resource with the value
    /// for pageIndex in the query being the current pageIndex plus 1.
    /// The link shall be omitted if pageIndex + 1 is greater that the
    /// last pageIndex of the list.
    /// </summary>
    public Link? Next { get; set; }

    /// <summary>
    /// "last" link.
    /// The href shall be the URI for the list resource with the value
    /// for pageIndex in the query being the last pageIndex of the list.
    /// </summary>
    public Link? Last { get; set; }
}
