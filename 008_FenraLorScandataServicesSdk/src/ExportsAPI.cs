/*
 * Creates and fetches exports of a project by building a relative route from the ids.
 * ProjectsClient resolves the project's region, and that region's SdsBaseUrl serves as the base
 * for the request.
 */
using System;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class ExportsAPI : IExportsAPI
    {
        private readonly ProjectsClient projectsClient;

        public ExportsAPI(ProjectsClient projectsClient)
        {
            // A null ProjectsClient fails here rather than on the first call.
            this.projectsClient = projectsClient ?? throw new ArgumentNullException(nameof(projectsClient));
        }

        public async Task<Export> AddAsync(string projectId, ExportCreationRequest creationRequest)
        {
            // The project id goes both into the route and to the region lookup.
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.PostItem<ExportCreationRequest, Export>(new Uri($"projects/{projectId}/exports", UriKind.Relative), creationRequest, regionInfo.SdsBaseUrl),
                projectId);
        }


        public async Task<Export> GetAsync(string projectId, string exportId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                await projectsClient.GetItem<Export>(new Uri($"projects/{projectId}/exports/{exportId}", UriKind.Relative), regionInfo.SdsBaseUrl),
                projectId);
        }
    }
}
