/*
 * Upload lifecycle of a run, starting at Created and ending in Complete or one of the Failed
 * states.
 */
namespace  Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

/// <summary>
/// Members have implicit values 0 through 5 in declaration order, so reordering them changes their
/// numbers.
/// </summary>
public enum RunStatus
{
    /// <summary>
    /// Initial Status, Upload Started
    /// </summary>
    Created,

    /// <summary>
    /// Point Cloud Upload finished
    /// </summary>
    ProcessingPointCloud,
    
    /// <summary>
    /// Images Upload Finished
    /// </summary>
    ProcessingImages,

    /// <summary>
    /// Point Cloud and Images Upload Finished, Run Complete
    /// </summary>
    Complete,

    /// <summary>
    /// Point Cloud upload not finished
    /// </summary>
    FailedPointCloud,

    /// <summary>
    /// Images upload not finished
    /// </summary>
    FailedImages
}
