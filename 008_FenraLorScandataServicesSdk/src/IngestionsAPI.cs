/*
 * Starts and looks up ingestions for a point cloud. Each method builds a relative route under the
 * project and point cloud and runs it through ProjectsClient against the region base URL found for
 * the project id.
 */
using System;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class IngestionsAPI : IIngestionsAPI

    {
        private readonly ProjectsClient projectsClient;

        public IngestionsAPI(ProjectsClient projectsClient)
        {
            // Null is rejected at construction, so the methods below can use the field without
            // checks.
            this.projectsClient = projectsClient ?? throw new ArgumentNullException(nameof(projectsClient));
        }

        public async Task<Ingestion> AddAsync(string projectId, string pointcloudId, IngestionCreationRequest creationRequest)
        {
            // The creation request is sent as the POST body, and the response is read as the new
            // Ingestion.
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.PostItem<IngestionCreationRequest, Ingestion>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/ingestions", UriKind.Relative),
                    creationRequest, regionInfo.SdsBaseUrl), projectId);
        }


        public async Task<Ingestion> GetAsync(string projectId, string pointcloudId, string ingestionId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<Ingestion>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/ingestions/{ingestionId}", UriKind.Relative), 
                    regionInfo.SdsBaseUrl), projectId);
        }
    }
}
