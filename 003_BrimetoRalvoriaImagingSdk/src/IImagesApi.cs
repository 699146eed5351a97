using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Images API: image records of a dataset, their uploads, downloads and tilesets.
/// </summary>
public interface IImagesApi
{
    /// <summary>
    /// Creates an image record and returns the URL to upload its file to.
    /// </summary>
    Task<ImageCreated> CreateImageAsync(string tenantTrn, string datasetId, CreateImage createImage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates 1 to 100 image records in one request.
    /// </summary>
    Task<List<ImageCreated>> CreateImagesAsync(string tenantTrn, string datasetId, List<CreateImage> createImages, CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes the upload of an image; a job id is returned when the service processes it in the background.
    /// </summary>
    Task<ImageOperationResult> CompleteUploadAsync(string tenantTrn, string datasetId, string imageId, CompleteUpload completeUpload, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a tileset for an image and returns the image with the tileset's upload URL.
    /// </summary>
    Task<Image> CreateTilesetAsync(string tenantTrn, string datasetId, string imageId, CreateTileset createTileset, CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes the upload of a tileset.
    /// </summary>
    Task<ImageOperationResult> CompleteTilesetUploadAsync(string tenantTrn, string datasetId, string imageId, TilesetCompleteUpload completeTilesetUpload, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists all images of a dataset.
    /// </summary>
    Task<List<Image>> ListImagesAsync(string tenantTrn, string datasetId, ImageQueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists one page of the images of a dataset.
    /// </summary>
    Task<PagedList<Image>?> ListImagesAsync(string tenantTrn, string datasetId, int pageIndex, int pageSize, ImageQueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists one page of the images below a path of a dataset.
    /// </summary>
    Task<PagedList<Image>?> ListImagesAsync(string tenantTrn, string datasetId, string path, bool recursive, int pageIndex, int pageSize, ImageQueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an image.
    /// </summary>
    Task<Image?> GetImageAsync(string tenantTrn, string datasetId, string imageId, ImageQueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an image.
    /// </summary>
    Task DeleteImageAsync(string tenantTrn, string datasetId, string imageId, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the images whose path starts with a prefix; returns the job id when the service deletes them in the background.
    /// </summary>
    Task<Guid?> DeleteImagesAsync(string tenantTrn, string datasetId, string pathPrefix, bool permanent = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates an image record, uploads a local file to it and completes the upload.
    /// </summary>
    Task<ImageOperationResult> UploadImageAsync(string tenantTrn, string datasetId, string localPath, CreateImage createImage, IProgress<int>? progress, CancellationToken cancellationToken);

    /// <summary>
    /// Uploads a local file to an image record already created and completes the upload.
    /// </summary>
    Task<ImageOperationResult> UploadImageAsync(string tenantTrn, string datasetId, string localPath, ImageCreated imageCreated, IProgress<int>? progress, bool deleteImageOnUploadFailure, CancellationToken cancellationToken);

    /// <summary>
    /// Creates a tileset for an image, uploads a local tileset file and completes the upload.
    /// </summary>
    Task<ImageOperationResult> UploadTilesetAsync(string tenantTrn, string datasetId, string imageId, string localPath, CreateTileset createTileset, IProgress<int>? progress, CancellationToken cancellationToken);

    /// <summary>
    /// Downloads the file of an image to a local path, in parallel byte ranges.
    /// </summary>
    Task DownloadImageAsync(string tenantTrn, string datasetId, string imageId, string localPath, IProgress<int>? progress, CancellationToken cancellationToken);

    /// <summary>
    /// Starts the ingestion of an image.
    /// </summary>
    Task<Job> IngestImageAsync(string tenantTrn, string datasetId, string imageId, CancellationToken cancellationToken = default);
}
