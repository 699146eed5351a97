/*
 * Lists export states: Created, InProgress, Completed and Failed.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public enum ExportStatus
    {
        Created,
        InProgress,
        Completed,
        Failed
    }
}
