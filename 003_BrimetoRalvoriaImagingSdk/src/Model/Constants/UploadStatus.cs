namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// Status of an image or a tileset: Pending until its upload is complete, then Ready, or
    /// PendingIngestion and Ingesting on the way to Ready when it is ingested; a tileset is
    /// Processing after its upload.
    /// </summary>
    public enum UploadStatus
    {
        Pending,
        Processing,
        PendingIngestion,
        Ingesting,
        Ready,
        Failed
    }
}
