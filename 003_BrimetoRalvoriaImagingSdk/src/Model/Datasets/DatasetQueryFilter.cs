namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;

/// <summary>
/// Attributes to query datasets by; a null attribute matches every dataset.
/// </summary>
public class DatasetQueryFilter
{
    /// <summary>
    /// Part of the dataset name, compared ignoring case.
    /// </summary>
    public string? Name { get; set; }
}
