/*
 * Adds and removes image datasets of a point cloud, routing each call through ProjectsClient so it
 * goes to the base URL of the project's region.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class ImageDatasetsAPI : IImageDatasetsAPI
    {
        private readonly ProjectsClient projectsClient;

        public ImageDatasetsAPI(ProjectsClient projectsClient)
        {
            // Null is rejected at construction.
            this.projectsClient = projectsClient ?? throw new ArgumentNullException(nameof(projectsClient));
        }

        public async Task<IEnumerable<ImageDataset>> AddImageDatasetsAsync(string projectId, string pointcloudId, 
            IEnumerable<ImageDatasetCreationRequest> creationRequests)
        {
            // All requests go in one POST as a collection, and the response body is read back as
            // the created datasets.
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                    await projectsClient.PostItem<IEnumerable<ImageDatasetCreationRequest>, IEnumerable<ImageDataset>>(
                        new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/imagedatasets", UriKind.Relative), 
                        creationRequests, regionInfo.SdsBaseUrl), projectId);
        }

        public async Task<bool> RemoveImageDatasetAsync(string projectId, string pointcloudId, string imageDatasetId)
        {
            // DeleteItemResult hands back the response itself so its status can be checked below.
            var response = await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.DeleteItemResult(
                    new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/imagedatasets/{imageDatasetId}", UriKind.Relative), regionInfo.SdsBaseUrl), projectId);

            // Only 200, 202 and 204 count as removed; any other status the call returns, such as
            // 404, yields false.
            return response.StatusCode == HttpStatusCode.OK ||
                   response.StatusCode == HttpStatusCode.NoContent ||
                   response.StatusCode == HttpStatusCode.Accepted;
        }
    }
}
