namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;

/// <summary>
/// Model to create a new dataset, or to onboard an existing one by its storage path.
/// </summary>
public class CreateDataset
{
    /// <summary>
    /// Name of the dataset.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Storage path of an existing dataset to onboard; null for a new, empty dataset.
    /// </summary>
    public string? Path { get; set; }
}
