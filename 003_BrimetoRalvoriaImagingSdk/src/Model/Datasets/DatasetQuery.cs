namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;

/// <summary>
/// Body of a dataset query: the filter and the page asked for.
/// </summary>
public class DatasetQuery
{
    public DatasetQueryFilter? Query { get; set; }

    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}
