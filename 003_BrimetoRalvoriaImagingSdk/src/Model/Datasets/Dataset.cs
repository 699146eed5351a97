namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;

/// <summary>
/// A dataset: a collection of images in a tenant.
/// </summary>
public class Dataset
{
    /// <summary>
    /// Unique ID of the dataset.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Name of the dataset.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Storage path of an existing dataset that was onboarded, if any.
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// Date and time the dataset was created.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; }

    /// <summary>
    /// GUID or TRN of the user who created the dataset.
    /// </summary>
    public string? CreatedBy { get; set; }
}
