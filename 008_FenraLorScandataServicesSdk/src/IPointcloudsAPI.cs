/*
 * Declares the point cloud operations: lookup, paged listing of point clouds and their files,
 * creation and removal, previews, registering files, and uploading local content. The upload
 * methods report progress through IProgress of UploadStatus and take a cancellation token. The
 * directory, single-file and path-array overloads are keyed by project and point cloud id. The
 * tuple overload instead carries three values per file and takes no ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FenraLor.ScandataServices.Sdk
{
    public interface IPointcloudsAPI
    {
        Task<Model.Pointcloud> GetAsync(string projectId, string pointcloudId);
        Task<Model.PageData<Model.Pointcloud>> ListAsync(string projectId, int pageIndex = 0, int pageSize = 100, string? filters = null);
        Task<Model.PageData<Model.DownloadableFile>> ListFilesAsync(string projectId, string pointcloudId, int pageIndex = 0, int pageSize = 100);
        Task<Model.Pointcloud> AddAsync(string projectId, Model.PointcloudCreationRequest creationRequest); 
        Task<bool> RemoveAsync(string projectId, string pointcloudId);
        Task<IEnumerable<Model.Preview>> ListPreviewsAsync(string projectId, string pointcloudId); 
        /// <summary>
        /// Registers files on a point cloud and returns one UploadableFile per entry. Each entry's
        /// UploadLink gives the address that file's content is sent to.
        /// </summary>
        Task<IEnumerable<Model.UploadableFile>> AddFilesAsync(string projectId, string pointcloudId, Model.FileCreationRequest fileCreationRequest);
        Task UploadDirectoryAsync(string projectId, string pointcloudId, string directoryPath, IProgress<UploadStatus> progress, CancellationToken cancellationToken);
        Task UploadFileAsync(string projectId, string pointcloudId, string filePath, IProgress<UploadStatus> progress, CancellationToken cancellationToken);
        Task UploadFilesAsync(string projectId, string pointcloudId, string[] filePaths, IProgress<UploadStatus> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other upload overloads, each tuple supplies two strings and a long per file
        /// in place of the shared project and point cloud ids.
        /// </summary>
        Task UploadFilesAsync((string, string, long)[] files, IProgress<UploadStatus> progress, CancellationToken cancellationToken);
    }
}
