/*
 * Point cloud states. Initializing is the first value and so is the default.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public enum PointcloudStatus
    {
        Initializing,
        InProgress,
        Ready,
        Failed
    }
}
