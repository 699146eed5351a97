/*
 * Implements the point cloud operations on top of ProjectsClient: every call finds the project's
 * region first (RunUsingRegionByProjectId) and sends its route relative to that region's
 * SdsBaseUrl, like the other resource APIs. Uploads register the local files on the point cloud
 * (AddFilesAsync), which gives one upload link per file, and then send the files to those links
 * through the Inner FileUploader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Inner;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Each operation passes projectId to RunUsingRegionByProjectId and builds its route as a
    /// relative Uri resolved against that region's SdsBaseUrl.
    /// </summary>
    internal class PointcloudsAPI : IPointcloudsAPI
    {
        private readonly ProjectsClient projectsClient;
        /// <summary>
        /// One uploader serves every upload of this instance. It creates a fresh TransferManager on
        /// each call.
        /// </summary>
        private readonly FileUploader fileUploader = new FileUploader();

        public PointcloudsAPI(ProjectsClient projectsClient)
        {
            this.projectsClient = projectsClient ?? throw new ArgumentNullException(nameof(projectsClient));
        }

        public async Task<Pointcloud> GetAsync(string projectId, string pointcloudId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<Pointcloud>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);
        }

        public async Task<PageData<Pointcloud>> ListAsync(string projectId, int pageIndex = 0, int pageSize = 100, string filters = null)
        {
            // The filter text is URI-escaped and the parameter is added only when it is non-empty.
            // The integer page values go in as they are.
            var filter = string.IsNullOrEmpty(filters) ? string.Empty : "&filters=" + Uri.EscapeDataString(filters);
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<PageData<Pointcloud>>(new Uri($"projects/{projectId}/pointclouds?pageIndex={pageIndex}&pageSize={pageSize}{filter}", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);
        }

        public async Task<PageData<DownloadableFile>> ListFilesAsync(string projectId, string pointcloudId, int pageIndex = 0, int pageSize = 100)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<PageData<DownloadableFile>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/files?pageIndex={pageIndex}&pageSize={pageSize}", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);
        }

        public async Task<Pointcloud> AddAsync(string projectId, PointcloudCreationRequest creationRequest)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.PostItem<PointcloudCreationRequest, Pointcloud>(new Uri($"projects/{projectId}/pointclouds", UriKind.Relative), creationRequest, regionInfo.SdsBaseUrl),
                projectId);
        }

        public async Task<bool> RemoveAsync(string projectId, string pointcloudId)
        {
            var response = await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.DeleteItemResult(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);

            // Only 200, 204 and 202 count as removed. A null response or any other status gives
            // false.
            return response != null &&
                   (response.StatusCode == HttpStatusCode.OK ||
                    response.StatusCode == HttpStatusCode.NoContent ||
                    response.StatusCode == HttpStatusCode.Accepted);
        }

        public async Task<IEnumerable<Preview>> ListPreviewsAsync(string projectId, string pointcloudId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<IEnumerable<Preview>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/previews", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);
        }

        public async Task<IEnumerable<UploadableFile>> AddFilesAsync(string projectId, string pointcloudId, FileCreationRequest fileCreationRequest)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.PostItem<FileCreationRequest, IEnumerable<UploadableFile>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/files", UriKind.Relative), fileCreationRequest, regionInfo.SdsBaseUrl),
                projectId);
        }

        /// <summary>
        /// Files in all subfolders are included. Under a directory on Windows, the file "a\b.las"
        /// is registered as "a/b.las". An empty directory still sends an empty registration request
        /// and uploads nothing.
        /// </summary>
        public Task UploadDirectoryAsync(string projectId, string pointcloudId, string directoryPath, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // Files keep their path below the directory as their name, with "/" between folders.
            var files = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories)
                .Select(f => (f, Path.GetRelativePath(directoryPath, f).Replace(Path.DirectorySeparatorChar, '/')))
                .ToArray();
            return RegisterAndUploadAsync(projectId, pointcloudId, files, progress, cancellationToken);
        }

        public Task UploadFileAsync(string projectId, string pointcloudId, string filePath, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // A single file takes the same path as a list of one.
            return UploadFilesAsync(projectId, pointcloudId, new[] { filePath }, progress, cancellationToken);
        }

        public Task UploadFilesAsync(string projectId, string pointcloudId, string[] filePaths, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // Only the file name is registered. Two paths with the same file name both match the
            // first returned entry of that name.
            return RegisterAndUploadAsync(projectId, pointcloudId, filePaths.Select(f => (f, Path.GetFileName(f))).ToArray(), progress, cancellationToken);
        }

        /// <summary>
        /// Each tuple is (local file path, upload link, size in bytes), as AddFilesAsync gave the link.
        /// </summary>
        public Task UploadFilesAsync((string, string, long)[] files, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // This overload skips registration. The caller must supply links and sizes already
            // obtained from AddFilesAsync.
            return fileUploader.UploadAsync(files, progress, cancellationToken);
        }

        /// <summary>
        /// The order matters: register all files first to get their links, then upload them. No
        /// upload starts before every link is known.
        /// </summary>
        private async Task RegisterAndUploadAsync(string projectId, string pointcloudId, (string path, string name)[] files, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // Sizes are read from disk here for the request and again when the transfers are
            // built.
            var request = new FileCreationRequest
            {
                Files = files.Select(f => new FileCreation { Name = f.name, Size = new FileInfo(f.path).Length }).ToArray()
            };
            // A null answer counts as an empty list, so the first file then fails the link check
            // below.
            var uploadable = (await AddFilesAsync(projectId, pointcloudId, request))?.ToList() ?? new List<UploadableFile>();

            // ToArray runs the lookup for every file now, so a missing link throws before any byte
            // is sent.
            var transfers = files.Select(f =>
            {
                // Links are matched to files by the registered name, not by their position in the
                // answer.
                var target = uploadable.FirstOrDefault(u => u.Name == f.name);
                if (string.IsNullOrEmpty(target?.UploadLink))
                {
                    throw new FileUploadFailedException($"No upload link was given for {f.name}.");
                }
                // The size travels with the link so the uploader can compute batch totals.
                return (f.path, target.UploadLink, new FileInfo(f.path).Length);
            }).ToArray();

            // The transfers go through the public tuple overload, the same entry an outside caller
            // with its own links would use.
            await UploadFilesAsync(transfers, progress, cancellationToken);
        }
    }
}
