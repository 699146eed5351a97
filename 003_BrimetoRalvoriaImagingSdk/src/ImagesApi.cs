/*
 * Implements the image operations of the imaging client: creating image records one at a time or
 * in bulk, listing and fetching them with optional rotation and URL query options, deleting them,
 * completing uploads and starting ingest jobs. JSON API calls go through the dataset client's
 * HttpClient using the base-class helpers, while file bytes travel over a second HttpClient
 * straight to the upload or download URLs the service returns. Every upload follows a fixed order:
 * create the image or tileset to obtain an upload URL, PUT the file whole or in numbered chunks,
 * then post the collected part ETags to complete it, deleting the image if any step fails.
 * Downloads read the image's size and download URL, fetch byte ranges in parallel through a
 * dataflow block, and write each range into one shared output file under a lock. Chunk size and
 * parallelism both come from ClientConfig, so uploads and downloads split a file into the same
 * ranges.
 */
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks.Dataflow;
using Brimeto.Ralvoria.Imaging.Sdk.Exceptions;
using Brimeto.Ralvoria.Imaging.Sdk.Internal;
using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

// Disable obsolete warnings for internal usage
#pragma warning disable CS0618

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Its only state is the transfer HttpClient; each call builds its request path from the tenant
/// TRN, dataset id and image id, and all three are checked for null or empty before any request is
/// sent.
/// </summary>
internal class ImagesApi : ApiBase, IImagesApi
{
    /// <summary>
    /// Tracks one chunk of a multipart upload. The part number is 1-based, and Etag stays null
    /// until that chunk's PUT succeeds and its response carries an ETag header.
    /// </summary>
    private class UploadPart
    {
        public int PartNumber { get; set; }

        /// <summary>
        /// Left null when the chunk was skipped, failed or got no ETag back; such parts are
        /// filtered out before the completion request is built.
        /// </summary>
        public string? Etag { get; set; }
    }

    /// <summary>
    /// Describes one byte range of a parallel download, together with the running count of bytes
    /// received for it, which the overall progress figure sums across all parts.
    /// </summary>
    private class DownloadPart
    {
        public long Start { get; set; }

        /// <summary>
        /// Inclusive last byte, as the HTTP Range header expects, so a part covers End - Start + 1
        /// bytes.
        /// </summary>
        public long End { get; set; }

        /// <summary>
        /// Set to the progress-wrapped response body just before the part is copied to disk.
        /// </summary>
        public Stream Stream { get; set; } = null!;

        public long Progress { get; internal set; }
    }

    /// <summary>
    /// Buffer size in bytes, shared by every FileStream this class opens.
    /// </summary>
    private const int BUFFER_SIZE = 81920;
    /// <summary>
    /// Used only for the PUTs and ranged GETs against URLs the service returns, and kept separate
    /// from the API client's HttpClient that carries the JSON calls.
    /// </summary>
    private readonly HttpClient _httpClientForUploadDownload;

    public ImagesApi(IDatasetsApiClient datasetsApiClient, HttpClient httpClientForUploadDownload)
        : base(datasetsApiClient)
    {
        _httpClientForUploadDownload = httpClientForUploadDownload;
    }

    /// <inheritdoc />
    public async Task<ImageCreated> CreateImageAsync(string tenantTrn, string datasetId, CreateImage createImage, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentNullException.ThrowIfNull(createImage);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images";
        return await PostAsync<ImageCreated>(path, createImage, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ImageCreated>> CreateImagesAsync(string tenantTrn, string datasetId, List<CreateImage> createImages, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentNullException.ThrowIfNull(createImages);

        // A bulk request must hold between 1 and 100 images. An empty or oversized list fails
        // here, before any request is sent.
        if (createImages.Count == 0)
        {
            throw new ArgumentException("At least one image must be provided.", nameof(createImages));
        }

        if (createImages.Count > 100)
        {
            throw new ArgumentException("Cannot create more than 100 images in a single request.", nameof(createImages));
        }

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/bulk";
        return await PostAsync<List<ImageCreated>>(path, createImages, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ImageOperationResult> CompleteUploadAsync(string tenantTrn, string datasetId, string imageId, CompleteUpload completeUpload, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);
        ArgumentNullException.ThrowIfNull(completeUpload);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}";
        // Posted directly rather than through PostAsync because the response status and Location
        // header are needed to find a job id, not just the body.
        var response = await _datasetsApiClient.HttpClient.PostAsJsonAsync(path, completeUpload, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
        await response.ThrowIfResponseIsErrorAsync();

        var image = await ReadFromJsonAsync<Image>(response.Content, cancellationToken);
        // A 202 Accepted with a Location header yields a JobId; any other success status leaves
        // JobId null.
        return CreateOperationResultAsync(response, image!);
    }

    /// <inheritdoc />
    public async Task<Image> CreateTilesetAsync(string tenantTrn, string datasetId, string imageId, CreateTileset createTileset, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);
        ArgumentNullException.ThrowIfNull(createTileset);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}/tileset";
        return await PostAsync<Image>(path, createTileset, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ImageOperationResult> CompleteTilesetUploadAsync(string tenantTrn, string datasetId, string imageId, TilesetCompleteUpload completeTilesetUpload, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);
        ArgumentNullException.ThrowIfNull(completeTilesetUpload);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}/tileset-complete";
        // Handled like CompleteUploadAsync: the raw response is kept so that a 202 with a Location
        // header can supply the job id.
        var response = await _datasetsApiClient.HttpClient.PostAsJsonAsync(path, completeTilesetUpload, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
        await response.ThrowIfResponseIsErrorAsync();

        var image = await ReadFromJsonAsync<Image>(response.Content, cancellationToken);
        return CreateOperationResultAsync(response, image!);
    }

    /// <inheritdoc />
    public async Task<List<Image>> ListImagesAsync(string tenantTrn, string datasetId, ImageQueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);

        // Gathers every page by passing the single-page overload to HandlePagedListAsync as the
        // page fetcher, so the same query options are applied to each page request.
        return await HandlePagedListAsync<Image>((pageIndex, pageSize, ct) => ListImagesAsync(tenantTrn, datasetId, pageIndex, pageSize, options, ct), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedList<Image>?> ListImagesAsync(string tenantTrn, string datasetId, int pageIndex, int pageSize, ImageQueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);

        string relativePath = $"tenants/{tenantTrn}/datasets/{datasetId}/images?pageIndex={pageIndex}&pageSize={pageSize}";
        // BuildQueryOptionsString returns either an empty string or text that starts with '&',
        // which is why it can be appended to a path that already carries pageIndex and pageSize.
        relativePath += BuildQueryOptionsString(options);

        return await GetAsync<PagedList<Image>>(relativePath, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedList<Image>?> ListImagesAsync(string tenantTrn, string datasetId, string path, bool recursive, int pageIndex, int pageSize, ImageQueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(path);

        string relativePath = $"tenants/{tenantTrn}/datasets/{datasetId}/images?pageIndex={pageIndex}&pageSize={pageSize}&path={path}&recursive={recursive}";
        relativePath += BuildQueryOptionsString(options);

        return await GetAsync<PagedList<Image>>(relativePath, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Image?> GetImageAsync(string tenantTrn, string datasetId, string imageId, ImageQueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);

        string path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}";

        // Only add query string if there are query options to include
        if (options != null && (options.RotationMode != RotationMode.None || options.GetImageUrls || options.GetTilesetUrls))
        {
            // The options string starts with '&', so that ampersand is trimmed to make it the
            // first query parameter; for example "&rotationMode={mode}" becomes
            // "?rotationMode={mode}".
            path += "?" + BuildQueryOptionsString(options)!.TrimStart('&');
        }

        return await GetAsync<Image>(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteImageAsync(string tenantTrn, string datasetId, string imageId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}";
        // A single image is removed through the base DeleteAsync helper, which sees no job id. The
        // bulk prefix delete below reads the status code itself instead.
        await DeleteAsync(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Guid?> DeleteImagesAsync(string tenantTrn, string datasetId, string pathPrefix, bool permanent = false, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(pathPrefix);

        // The prefix is escaped because it may contain slashes, spaces or other characters that
        // would otherwise break the query string.
        var encodedPathPrefix = Uri.EscapeDataString(pathPrefix);
        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images?pathPrefix={encodedPathPrefix}&permanent={permanent.ToString().ToLowerInvariant()}";

        // Sent directly rather than through DeleteAsync so that 204 and 202 can be told apart.
        var response = await _datasetsApiClient.HttpClient.DeleteAsync(path, cancellationToken).ConfigureAwait(false);

        // 204 No Content means the delete finished without a background job, so there is no job id
        // to return.
        if (response.StatusCode == HttpStatusCode.NoContent)
        {
            return null;
        }

        // 202 Accepted means the server queued the delete. The id is parsed from the Location
        // header and may still be null if no GUID follows "/jobs/".
        if (response.StatusCode == HttpStatusCode.Accepted && response.Headers.Location != null)
        {
            return ExtractJobIdFromLocation(response.Headers.Location);
        }

        // Error statuses throw here. Any other success status, or a 202 without a Location header,
        // returns null.
        await response.ThrowIfResponseIsErrorAsync();
        return null;
    }

    /// <summary>
    /// Uploads an image from the local file system to the dataset. This is a high-level method that handles the complete upload process,
    /// including creating the image record, uploading the file, and completing the upload.
    /// The method automatically handles both single-part and multipart uploads based on the file size and ClientConfig.ChunkSize.
    /// Use CreateImageAsync and CompleteUploadAsync for upload methods when a client manages the direct upload.
    /// </summary>
    /// <param name="tenantTrn">Tenant TRN that owns the dataset.</param>
    /// <param name="datasetId">Datasets id to add the image to.</param>
    /// <param name="localPath">Path to the local image file to upload.</param>
    /// <param name="createImage">Image creation parameters including dataCollectionTime, path, and multipart flag.</param>
    /// <param name="progress">Optional progress reporter for the upload operation.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that represents the asynchronous upload operation, containing the image operation result.</returns>
    /// <exception cref="ArgumentException">Thrown when parameters are invalid or multipart flag doesn't match file size requirements.</exception>
    /// <exception cref="FileNotFoundException">Thrown when the local file is not found.</exception>
    /// <exception cref="FileTransferException">Thrown when a transfer error occurs during upload.</exception>
    /// <exception cref="ProblemDetailsException">Thrown when the API returns an error response.</exception>
    public async Task<ImageOperationResult> UploadImageAsync(string tenantTrn, string datasetId, string localPath, CreateImage createImage, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(localPath);
        ArgumentNullException.ThrowIfNull(createImage);

        // The file is checked before the image record is created, so a missing file leaves nothing
        // on the server.
        var fileInfo = new FileInfo(localPath);
        if (!fileInfo.Exists)
        {
            throw new FileNotFoundException("Image not found", localPath);
        }

        // Validate multipart flag against file size
        ValidateMultipartFlag(createImage.Multipart, fileInfo.Length, nameof(createImage));

        // The image record is created only after the file and multipart checks pass, so an invalid
        // request never leaves an empty record behind.
        var imageCreated = await CreateImageAsync(tenantTrn, datasetId, createImage, cancellationToken).ConfigureAwait(false);

        // Passes true for deleteImageOnUploadFailure, so a failed upload removes the record
        // created just above. The UploadUrl from the creation response is taken as set.
        return await UploadAndCompleteImageAsync(tenantTrn, datasetId, localPath, imageCreated.Id, imageCreated.UploadUrl!, createImage.Multipart, progress, cancellationToken, true);
    }

    /// <summary>
    /// Uploads an image from the local file system using an existing ImageCreated response with an UploadUrl.
    /// Use this method when you have obtained an ImageCreated result from CreateImagesAsync (bulk creation) or CreateImageAsync (single creation).
    /// This is a convenience method that extracts the necessary upload information from the ImageCreated object (ID, TransferUrl, and Multipart flag).
    /// </summary>
    /// <param name="tenantTrn">Tenant TRN that owns the dataset.</param>
    /// <param name="datasetId">Datasets id to add the image to.</param>
    /// <param name="localPath">Path to the local image file to upload.</param>
    /// <param name="imageCreated">ImageCreated object containing the upload URL and multipart flag from the creation response.</param>
    /// <param name="progress">Optional progress reporter for the upload operation.</param>
    /// <param name="deleteImageOnUploadFailure">Delete the image from the dataset when an upload failure occurs.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that represents the asynchronous upload operation, containing the image operation result.</returns>
    /// <exception cref="ArgumentException">Thrown when the ImageCreated object is invalid, doesn't have a TransferUrl, or multipart flag doesn't match file size requirements.</exception>
    /// <exception cref="FileNotFoundException">Thrown when the local file is not found.</exception>
    /// <exception cref="FileTransferException">Thrown when a transfer error occurs during upload.</exception>
    /// <exception cref="ProblemDetailsException">Thrown when the API returns an error response.</exception>
    public async Task<ImageOperationResult> UploadImageAsync(string tenantTrn, string datasetId, string localPath, ImageCreated imageCreated, IProgress<int>? progress, bool deleteImageOnUploadFailure, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(localPath);
        ArgumentNullException.ThrowIfNull(imageCreated);

        // These checks cover responses from both bulk and single creation. Each one fails before
        // the file system or network is touched.
        if (imageCreated.UploadUrl == null)
        {
            throw new ArgumentException("ImageCreated must have an UploadUrl", nameof(imageCreated));
        }

        if (!imageCreated.Multipart.HasValue)
        {
            throw new ArgumentException("ImageCreated must have a Multipart property set", nameof(imageCreated));
        }

        if (string.IsNullOrEmpty(imageCreated.Id))
        {
            throw new ArgumentException("ImageCreated must have an Id", nameof(imageCreated));
        }

        var fileInfo = new FileInfo(localPath);
        if (!fileInfo.Exists)
        {
            throw new FileNotFoundException("Image not found", localPath);
        }

        // Multipart comes from the creation response rather than from the caller, so the chosen
        // upload style matches what the server prepared for this image.
        bool multipart = imageCreated.Multipart.Value;
        // Validate multipart flag against file size
        ValidateMultipartFlag(multipart, fileInfo.Length, nameof(imageCreated));

        return await UploadAndCompleteImageAsync(tenantTrn, datasetId, localPath, imageCreated.Id, imageCreated.UploadUrl, multipart, progress, cancellationToken, deleteImageOnUploadFailure);
    }

    /// <summary>
    /// Shared by both UploadImageAsync overloads. It uploads the file in a single PUT or in chunks,
    /// then posts the completion request. On any failure it can delete the image before rethrowing.
    /// </summary>
    private async Task<ImageOperationResult> UploadAndCompleteImageAsync(string tenantTrn, string datasetId, string localPath, string imageId, Uri uploadUrl, bool multipart, IProgress<int>? progress, CancellationToken cancellationToken, bool deleteImageOnUploadFailure = true)
    {
        // This FileInfo is read again here; both callers have already checked that the file exists
        // and that its size fits the multipart flag.
        var fileInfo = new FileInfo(localPath);

        // Upload the file to the generated URL
        CompleteUploadPart[]? parts = null;
        try
        {
            if (!multipart)
            {
                await UploadSinglePartImageAsync(uploadUrl, fileInfo, progress, cancellationToken);
            }
            else
            {
                var uploadedParts = await UploadMultipartImagePartsAsync(uploadUrl, fileInfo, progress, cancellationToken);
                // Parts without an ETag are dropped. For a single-part upload parts stays null, so
                // the completion request carries no part list.
                parts = uploadedParts.Where(p => !string.IsNullOrEmpty(p.Etag)).Select(p => new CompleteUploadPart { PartNumber = p.PartNumber, Etag = p.Etag }).ToArray();
            }

            var completeUpload = new CompleteUpload
            {
                Parts = parts
            };

            // A failed completion call is wrapped in a FileTransferException naming the file. The
            // one exception passed through unchanged is a cancellation the caller asked for.
            try
            {
                return await CompleteUploadAsync(tenantTrn, datasetId, imageId, completeUpload, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                throw FileTransferException.ForTransfer($"Failed to complete the upload of {fileInfo.Name}: {ex.Message}", ex);
            }
        }
        catch (Exception)
        {
            // Cleanup runs for every failure of the upload or the completion. The delete uses
            // CancellationToken.None so it is still sent after the caller cancels, and any error
            // it throws is swallowed.
            try
            {
                if (deleteImageOnUploadFailure)
                {
                    await DeleteImageAsync(tenantTrn, datasetId, imageId, CancellationToken.None);
                }
            }
            catch
            {
                // do nothing
            }

            // The bare throw rethrows the original upload or completion exception with its stack,
            // not anything raised by the cleanup delete.
            throw;
        }
    }

    /// <summary>
    /// Multipart needs a file larger than one chunk, and single part is capped at 5 GB. Example
    /// with a 10 MB chunk: a file of exactly 10 MB with multipart throws, while 10 MB plus one byte
    /// is allowed and uploads as two parts, the second of one byte.
    /// </summary>
    private void ValidateMultipartFlag(bool multipart, long fileLength, string paramName)
    {
        if (multipart && fileLength <= _datasetsApiClient.ClientConfig.ChunkSize)
        {
            throw new ArgumentException("Multipart upload cannot be true for files smaller than or equal to the chunk size", paramName);
        }

        // 5 * 1024 * 1024 is computed as an int (5,242,880), and multiplying by 1024L widens it to
        // long, giving 5,368,709,120 without overflow.
        if (!multipart && fileLength > 5 * 1024 * 1024 * 1024L)
        {
            throw new ArgumentException("Single part upload cannot exceed 5 GB", paramName);
        }
    }

    /// <summary>
    /// Uploads a tileset file from the local file system to an existing image in the dataset.
    /// This is a high-level method that handles the complete tileset upload process, including creating the upload URL,
    /// uploading the file, and completing the upload.
    /// The method automatically handles both single-part and multipart uploads based on the file size and ClientConfig.ChunkSize.
    /// The tileset file must be in a format that can be unpacked by the cloud service (for example, a .tar.gz archive).
    /// After the upload completes, the tileset must undergo processing before Unreal Streaming can access it.
    /// </summary>
    /// <param name="tenantTrn">Tenant TRN that owns the dataset.</param>
    /// <param name="datasetId">Datasets id that contains the image.</param>
    /// <param name="imageId">Image identifier to associate the tileset with.</param>
    /// <param name="localPath">Path to the local tileset file to upload (e.g., a .tar.gz archive).</param>
    /// <param name="createTileset">Tileset creation parameters including the multipart flag.</param>
    /// <param name="progress">Optional progress reporter for the upload operation.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that represents the asynchronous upload operation, containing the image operation result.</returns>
    /// <exception cref="ArgumentException">Thrown when parameters are invalid or multipart flag doesn't match file size requirements.</exception>
    /// <exception cref="FileNotFoundException">Thrown when the local file is not found.</exception>
    /// <exception cref="FileTransferException">Thrown when a transfer error occurs during upload.</exception>
    /// <exception cref="ProblemDetailsException">Thrown when the API returns an error response.</exception>
    public async Task<ImageOperationResult> UploadTilesetAsync(string tenantTrn, string datasetId, string imageId, string localPath, CreateTileset createTileset, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);
        ArgumentException.ThrowIfNullOrEmpty(localPath);
        ArgumentNullException.ThrowIfNull(createTileset);

        var fileInfo = new FileInfo(localPath);
        if (!fileInfo.Exists)
        {
            throw new FileNotFoundException("Tileset file not found", localPath);
        }

        // Validate multipart flag against file size
        if (createTileset.Multipart && fileInfo.Length <= _datasetsApiClient.ClientConfig.ChunkSize)
        {
            // Repeats the rules of ValidateMultipartFlag inline; the error messages are the same,
            // and the parameter name is createTileset.
            throw new ArgumentException("Multipart upload cannot be true for files smaller than or equal to the chunk size", nameof(createTileset));
        }

        // The 5L at the front makes every step of the product long, giving the same
        // 5,368,709,120-byte limit.
        if (!createTileset.Multipart && fileInfo.Length > 5L * 1024 * 1024 * 1024)
        {
            throw new ArgumentException("Single part upload cannot exceed 5 GB", nameof(createTileset));
        }

        // Create the tileset and get the upload URL
        var image = await CreateTilesetAsync(tenantTrn, datasetId, imageId, createTileset, cancellationToken).ConfigureAwait(false);
        // Tileset creation happens before this try. If creation fails, nothing is deleted and its
        // exception reaches the caller directly.
        try
        {
            // Upload the file to the generated URL
            IEnumerable<UploadPart>? uploadedParts = null;
            TilesetCompleteUploadPart[]? parts = null;
            if (!createTileset.Multipart)
            {
                // The upload URL comes from the tileset section of the image returned by
                // CreateTilesetAsync and is taken as set.
                await UploadSinglePartImageAsync(image.Tileset!.UploadUrl!, fileInfo, progress, cancellationToken);
            }
            else
            {
                uploadedParts = await UploadMultipartImagePartsAsync(image.Tileset!.UploadUrl!, fileInfo, progress, cancellationToken);
                // Parts without an ETag are filtered out, the same way as for image uploads.
                parts = uploadedParts.Where(p => !string.IsNullOrEmpty(p.Etag)).Select(p => new TilesetCompleteUploadPart { PartNumber = p.PartNumber, Etag = p.Etag }).ToArray();
            }

            // Complete the upload
            if (!cancellationToken.IsCancellationRequested)
            {
                // This block runs only when no cancellation was requested. Otherwise control
                // leaves the try and the method returns the image from tileset creation, with no
                // job id.
                var completeTilesetUpload = new TilesetCompleteUpload
                {
                    Parts = parts
                };

                // Completion errors are wrapped in a FileTransferException naming the tileset
                // file. A cancellation the caller asked for passes through unchanged.
                try
                {
                    return await CompleteTilesetUploadAsync(tenantTrn, datasetId, imageId, completeTilesetUpload, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    throw FileTransferException.ForTransfer($"Failed to complete the upload of tileset {fileInfo.Name}: {ex.Message}", ex);
                }
            }
        }
        catch (Exception)
        {
            // Cleanup calls DeleteImageAsync with the id of the image returned by
            // CreateTilesetAsync, using CancellationToken.None. Errors from this delete are
            // swallowed so the original exception is what gets rethrown.
            try
            {
                if (image?.Id != null)
                {
                    await DeleteImageAsync(tenantTrn, datasetId, image.Id, CancellationToken.None);
                }
            }
            catch
            {
                // do nothing
            }

            throw;
        }

        // Reached only when completion was skipped because cancellation had been requested. The
        // result wraps the image as returned at tileset creation and carries no job id.
        return new ImageOperationResult { Image = image! };
    }

    /// <inheritdoc />
    public async Task DownloadImageAsync(string tenantTrn, string datasetId, string imageId, string localPath, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);
        ArgumentException.ThrowIfNullOrEmpty(localPath);

        // Fetched with no query options, so the response is the plain record that supplies Size
        // and DownloadUrl.
        var image = await GetImageAsync(tenantTrn, datasetId, imageId, null, cancellationToken).ConfigureAwait(false);

        if (image!.DownloadUrl == null)
        {
            throw new FileContentNotAvailableException("Image is not in a downloadable state.");
        }

        // The output file is created at localPath only after the image is known to have a download
        // URL.
        await DownloadImagePartsAsync(localPath, image, progress, cancellationToken);
    }

    /// <summary>
    /// Copies one downloaded range into the shared output file in two stages. The network body goes
    /// to a private temp file with no lock held, and only the local copy into the output file is
    /// serialized.
    /// </summary>
    private static async Task DownloadPartAsync(DownloadPart part, SemaphoreSlim streamLockSemaphore, FileStream fileStream, CancellationToken cancellationToken)
    {
        // First, download the part to a temporary file to avoid locking issues
        var tempFilePath = Path.GetTempFileName();
        // The outer finally removes the temp file whether the part succeeds, fails or is canceled.
        try
        {
            await using (var tempFileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true))
            {
                // Because this read happens outside the lock, several parts can stream from the
                // network at the same time.
                await part.Stream.CopyToAsync(tempFileStream, cancellationToken);
            }

            // Now acquire the lock and copy from temp file to target file
            await streamLockSemaphore.WaitAsync(cancellationToken);
            // The Seek and the copy must run as one unit under the semaphore, because every part
            // shares one FileStream position. Without the lock, another part could move the
            // position between them and write its bytes into the wrong range.
            try
            {
                // Create a new stream for reading to avoid seek/position conflicts
                await using (var tempFileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, true))
                {
                    // Seeking to part.Start puts the bytes at their absolute offset, so parts can
                    // finish in any order and still land correctly.
                    fileStream.Seek(part.Start, SeekOrigin.Begin);
                    await tempFileStream.CopyToAsync(fileStream, cancellationToken);
                }
            }
            finally
            {
                // Released in finally so that a failed or canceled copy does not block the other
                // parts forever.
                streamLockSemaphore.Release();
            }
        }
        finally
        {
            // Clean up temp file
            try
            {
                // Errors from the delete are ignored so they cannot hide the exception that ended
                // the download.
                File.Delete(tempFilePath);
            }
            catch
            {
                // Ignore cleanup errors
            }
        }
    }

    /// <summary>
    /// Splits the image into ChunkSize ranges, downloads up to MaxConcurrentRequests of them at
    /// once, and reports progress as a share of the whole image size.
    /// </summary>
    private async Task DownloadImagePartsAsync(string localPath, Image image, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        // Build parts for downloading
        var streamParts = new List<DownloadPart>();
        // Example with ChunkSize 10 and Size 25: the parts are 0-9, 10-19 and 20-24. When Size is
        // null or 0 the loop never runs, so an empty file is created and 100 is reported.
        for (long i = 0; i < image.Size; i += _datasetsApiClient.ClientConfig.ChunkSize)
        {
            streamParts.Add(new DownloadPart { Start = i, End = Math.Min(i + _datasetsApiClient.ClientConfig.ChunkSize, image.Size!.Value) - 1 });
        }

        // Download the parts in parallel
        var streamLockSemaphore = new SemaphoreSlim(1);

        // FileMode.Create truncates any existing file. The stream is opened before the block
        // starts so that all parts write through one handle, and it stays open until Completion
        // has been awaited.
        await using var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, BUFFER_SIZE, true);

        // Runs up to MaxConcurrentRequests parts at a time. The block's own CancellationToken
        // stops it from processing further parts once cancellation is requested.
        var downloadPartBlock = new ActionBlock<DownloadPart>(async part =>
        {
            // A part taken from the queue after cancellation returns without sending a request.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, image.DownloadUrl);
                // The range is inclusive, so part 10-19 asks for exactly ten bytes.
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(part.Start, part.End);

                // ResponseHeadersRead returns as soon as the headers arrive, so the body streams
                // through the progress wrapper instead of being buffered in memory first.
                var response = await _httpClientForUploadDownload.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                await response.ThrowIfResponseIsErrorAsync();

                // This is 0 when the response has no Content-Length; in that case the part's bytes
                // are not counted toward progress.
                var contentLength = response.Content.Headers.ContentLength ?? 0;

                var streamProgress = await response.Content.ReadAsStreamAsync(cancellationToken);
                await using var progressStream = new ProgressStream.ProgressStream(streamProgress, new Progress<int>(bytesRead =>
                {
                    if (contentLength > 0)
                    {
                        // Track progress of each part
                        part.Progress += bytesRead;
                        // The percentage sums the bytes received across all parts against the
                        // image size. For example, 10 bytes of a 25-byte image reports 40.
                        progress?.Report((int)(streamParts.Sum(p => p.Progress) / (double)image.Size!.Value * 100));
                    }
                }));

                // The progress wrapper replaces the placeholder stream, so DownloadPartAsync reads
                // the body through it and every read updates the count.
                part.Stream = progressStream;
                await DownloadPartAsync(part, streamLockSemaphore, fileStream, cancellationToken);
            }
            catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                // A cancellation the caller did not ask for is treated as a timeout. Exceptions
                // other than these two propagate unchanged and fault the block.
                throw FileTransferException.ForTimeout(ex);
            }
            catch (HttpRequestException ex)
            {
                // Network errors are wrapped with a message saying that a part of the image
                // failed.
                throw FileTransferException.ForTransfer("Failed to download part of image: " + ex.Message, ex);
            }
        }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = _datasetsApiClient.ClientConfig.MaxConcurrentRequests, CancellationToken = cancellationToken });

        foreach (var part in streamParts)
        {
            // Queueing stops if cancellation is requested. If the block has already faulted,
            // SendAsync returns false instead of throwing, and the fault comes out of the
            // Completion await below.
            await downloadPartBlock.SendAsync(part, cancellationToken).ConfigureAwait(false);
        }

        downloadPartBlock.Complete();
        // Awaiting Completion rethrows the first failure from any part, so one failed range fails
        // the whole download.
        await downloadPartBlock.Completion.ConfigureAwait(false);
        // Reported after every part is written, which also reaches 100 when some parts had no
        // Content-Length and were never counted.
        progress?.Report(100);
    }

    /// <summary>
    /// Sends the whole file in one PUT to the upload URL and converts cancellations the caller did
    /// not ask for, and network errors, into FileTransferException.
    /// </summary>
    private async Task UploadSinglePartImageAsync(Uri uploadUrl, FileInfo fileInfo, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        // FileShare Read, Write and Delete let other processes keep reading, writing or deleting
        // the file while it is being uploaded.
        using var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, BUFFER_SIZE, true);

        var totalBytes = fileStream.Length;
        var overallBytesRead = 0L;

        // Wrap the upload stream in a progress stream to report progress as the upload happens
        var streamProgress = new Progress<int>(bytesRead =>
        {
            // The running total lives in the closure. For example, 50 of 200 bytes sent reports
            // 25.
            overallBytesRead += bytesRead;
            progress?.Report((int)(((double)overallBytesRead / totalBytes * 100)));
        });

        using var progressStream = new ProgressStream.ProgressStream(fileStream, streamProgress);
        using var content = new StreamContent(progressStream);

        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        // The length is set from the file so the request declares the full size up front.
        content.Headers.ContentLength = totalBytes;

        try
        {
            var response = await _httpClientForUploadDownload.PutAsync(uploadUrl, content, cancellationToken);
            await response.ThrowIfResponseIsErrorAsync();

            // Sent after a successful response, so callers see 100 even if the last progress
            // callback rounded down.
            progress?.Report(100);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The operation was not canceled by the user, it must have timed out
            throw FileTransferException.ForTimeout(ex);
        }
        catch (HttpRequestException ex)
        {
            // Network errors are wrapped with a message naming the image upload.
            throw FileTransferException.ForTransfer("Network error occurred during image upload: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Uploads the file as numbered chunks in parallel and returns every part with whatever ETag it
    /// received; callers drop parts without one.
    /// </summary>
    private async Task<IEnumerable<UploadPart>> UploadMultipartImagePartsAsync(Uri uploadUrl, FileInfo fileInfo, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        var chunksize = _datasetsApiClient.ClientConfig.ChunkSize;

        // Rounds up so the last partial chunk gets its own part; for example 25 / 10 gives 3.
        int chunks = (int)Math.Ceiling(fileInfo.Length / (double)chunksize);

        // Part numbers are 1-based, and PartNumber - 1 is used both as the index into
        // partsProgress and to compute the file offset.
        List<UploadPart> parts = Enumerable.Range(1, chunks).Select(i => new UploadPart { PartNumber = i }).ToList();

        // keep track of upload progress of each part so that we can have an overall view
        long[] partsProgress = new long[chunks];

        // Runs up to MaxConcurrentRequests chunk uploads at once, stopped by the block's
        // CancellationToken.
        var uploadPartBlock = new ActionBlock<UploadPart>(async part =>
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Determine the starting point of the chunk in the file
            long startOffset = (part.PartNumber - 1) * chunksize;

            // Determine how many bytes to read for this chunk
            long bytesToUpload = Math.Min(chunksize, fileInfo.Length - startOffset);
            // With 25 bytes and a chunk size of 10, part 3 starts at 20 and sends min(10, 5) = 5
            // bytes. A zero or negative count returns without an ETag.
            if (bytesToUpload <= 0)
            {
                return;
            }

            try
            {
                // Each part opens its own stream, so parallel parts never share a file position.
                using var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, BUFFER_SIZE, true);

                // totalBytes is the full file length, not this chunk's size. It is the denominator
                // for overall progress.
                var totalBytes = fileStream.Length;

                // The substream exposes only bytes startOffset through startOffset + bytesToUpload
                // - 1 of the file.
                var partStream = new SubstreamSharp.Substream(fileStream, startOffset, bytesToUpload);

                // Replace the placeholder partNumber with the current part number. Ex: https://storage.example/55a3cecc-601e-4a52-a29e-e2e920af3863/00-00-00/aerial-rgb.jpg?signed=true&partNumber=*
                var partUploadUrl = uploadUrl.AbsoluteUri.Replace("partNumber=*", $"partNumber={part.PartNumber}");

                // Wrap the upload stream in a progress stream to report progress as the upload happens
                var partProgress = new Progress<int>(bytesRead =>
                {
                    // Each part adds only to its own slot. For example, with a 25-byte file and
                    // parts that have sent 10 and 3 bytes, the sum is 13 and the report is 52.
                    partsProgress[part.PartNumber - 1] += bytesRead;
                    var overallProgress = (double)partsProgress.Sum() / totalBytes;
                    progress?.Report((int)(overallProgress * 100));
                });

                using var progressStream = new ProgressStream.ProgressStream(partStream, partProgress);
                using var content = new StreamContent(progressStream);

                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

                // The chunk must match the size specified when the image was created (via CreateImageAsync with the same chunk size)
                content.Headers.ContentLength = bytesToUpload;

                // Each chunk is sent to the upload URL with the real part number put in place of
                // the "partNumber=*" placeholder.
                var response = await _httpClientForUploadDownload.PutAsync(new Uri(partUploadUrl), content, cancellationToken);
                await response.ThrowIfResponseIsErrorAsync();

                // The tag is kept as the server returned it and is later sent back in the
                // completion request for this part number.
                part.Etag = response.Headers.ETag?.Tag;
            }
            catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                // The operation was not canceled by the user, it must have timed out
                throw FileTransferException.ForTimeout(ex);
            }
            catch (HttpRequestException ex)
            {
                // Network errors are wrapped with a message naming the part number and the file.
                throw FileTransferException.ForTransfer($"Failed to upload part {part.PartNumber} of {fileInfo.Name}: {ex.Message}", ex);
            }
        }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = _datasetsApiClient.ClientConfig.MaxConcurrentRequests, CancellationToken = cancellationToken });

        foreach (var part in parts)
        {
            // Posted with CancellationToken.None. Cancellation is enforced by the block's own
            // token and by the check at the start of each part.
            await uploadPartBlock.SendAsync(part, CancellationToken.None);
        }

        uploadPartBlock.Complete();
        // Awaiting Completion rethrows the first failed part, so the caller's cleanup runs.
        await uploadPartBlock.Completion;

        progress?.Report(100);
        // Every part is returned, including any without an ETag; callers filter those out before
        // building the completion request.
        return parts;
    }

    private async Task<Image> PollTilesetStatusAsync(string tenantTrn, string datasetId, string imageId, CancellationToken cancellationToken)
    {
        while (true)
        {
            // Small delay. Start with a delay instead of checking immediately.
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);

            var image = await GetImageAsync(tenantTrn, datasetId, imageId, null, cancellationToken).ConfigureAwait(false);
            if (image?.Tileset?.Status != UploadStatus.Processing || cancellationToken.IsCancellationRequested)
            {
                return image!;
            }
        }
    }

    /// <summary>
    /// Extracts the job ID from a Location header URI.
    /// Expected format: /datasets/{datasetId}/jobs/{jobId} or .../jobs/{jobId}/status
    /// </summary>
    private static Guid? ExtractJobIdFromLocation(Uri locationUri)
    {
        // Works on the full string form, so absolute and relative Location values are handled the
        // same way.
        var uriString = locationUri.ToString();

        // Find "/jobs/" in the URI path
        const string jobsPathSegment = "/jobs/";
        // LastIndexOf with a case-insensitive comparison picks the last "/jobs/" segment, so an
        // earlier "jobs" part of the path does not confuse the match.
        var jobsIndex = uriString.LastIndexOf(jobsPathSegment, StringComparison.OrdinalIgnoreCase);

        if (jobsIndex >= 0)
        {
            // Extract everything after "/jobs/"
            var jobIdStartIndex = jobsIndex + jobsPathSegment.Length;
            var remainingPath = uriString[jobIdStartIndex..];

            // The job ID is the next path segment (before any trailing "/")
            var jobIdEndIndex = remainingPath.IndexOf('/');
            // For example ".../jobs/{guid}/status" cuts at the next slash and leaves "{guid}".
            // Without a later slash the whole remainder is used.
            var jobIdString = jobIdEndIndex >= 0 ? remainingPath[..jobIdEndIndex] : remainingPath;

            // Anything after "/jobs/" that is not a valid GUID leads to null rather than an
            // exception.
            if (Guid.TryParse(jobIdString, out var jobId))
            {
                return jobId;
            }
        }

        // Unable to extract valid job ID from Location header
        return null;
    }

    /// <summary>
    /// Runs synchronously. It attaches a job id only for 202 Accepted with a Location header, so a
    /// plain 200 completion returns the image with JobId null.
    /// </summary>
    private static ImageOperationResult CreateOperationResultAsync(HttpResponseMessage response, Image image)
    {
        Guid? jobId = null;

        // Check if status is 202 Accepted and Location header exists
        if (response.StatusCode == HttpStatusCode.Accepted && response.Headers.Location != null)
        {
            jobId = ExtractJobIdFromLocation(response.Headers.Location);
        }

        return new ImageOperationResult
        {
            Image = image,
            JobId = jobId
        };
    }

    /// <inheritdoc />
    public async Task<Job> IngestImageAsync(string tenantTrn, string datasetId, string imageId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);
        ArgumentException.ThrowIfNullOrEmpty(imageId);

        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/images/{imageId}/ingest";
        // Sends an empty JSON object as the body because the endpoint takes no input beyond the
        // path.
        return await PostAsync<Job>(path, new { }, cancellationToken);
    }

    /// <summary>
    /// Builds a query string for image query options
    /// </summary>
    private static string BuildQueryOptionsString(ImageQueryOptions? options)
    {
        // With null options the result is empty, so callers append nothing.
        if (options == null)
        {
            return string.Empty;
        }

        var queryParts = new List<string>();

        // Axis, handedness and rotation-order settings are sent only together with a rotation
        // mode; when the mode is None they are left out.
        if (options.RotationMode != RotationMode.None)
        {
            // The query value is the enum member's name in lower case.
            queryParts.Add($"rotationMode={options.RotationMode.ToString().ToLowerInvariant()}");

            if (options.TargetUpAxis.HasValue)
            {
                queryParts.Add($"targetUpAxis={options.TargetUpAxis.Value}");
            }

            if (options.TargetForwardAxis.HasValue)
            {
                queryParts.Add($"targetForwardAxis={options.TargetForwardAxis.Value}");
            }

            if (options.TargetHandedness.HasValue)
            {
                queryParts.Add($"targetHandedness={options.TargetHandedness.Value}");
            }

            if (options.TargetRotationOrder.HasValue)
            {
                queryParts.Add($"targetRotationOrder={options.TargetRotationOrder.Value}");
            }
        }

        if (options.GetImageUrls)
        {
            queryParts.Add("getImageUrls=true");
        }

        if (options.GetTilesetUrls)
        {
            queryParts.Add("getTilesetUrls=true");
        }

        // The result starts with '&' so it can follow an existing query. For example, a rotation
        // mode plus GetImageUrls gives "&rotationMode={mode}&getImageUrls=true".
        return queryParts.Count > 0 ? "&" + string.Join("&", queryParts) : string.Empty;
    }
}
