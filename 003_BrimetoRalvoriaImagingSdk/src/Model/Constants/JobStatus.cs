namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// State of a job; Completed, Failed and Cancelled are final.
    /// </summary>
    public enum JobStatus
    {
        Queued,
        Running,
        Completed,
        Failed,
        Cancelled
    }
}
