/*
 * Gives read-only access to the tilesets of a point cloud. Both methods run through
 * RunUsingRegionByProjectId, keyed by the project id. They send a GET for a relative URI against
 * the region's SdsBaseUrl and deserialize the result as a list of tilesets or as a single one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Implementation of <see cref="ITilesetsAPI"/>
    /// </summary>
    internal class TilesetsAPI : ITilesetsAPI
    {
        /// <summary>
        /// This field is never null, because the constructor throws ArgumentNullException
        /// otherwise.
        /// </summary>
        private readonly ProjectsClient projectsClient;

        public TilesetsAPI(ProjectsClient projectsClient)
        {
            this.projectsClient = projectsClient ??
                throw new ArgumentNullException(nameof(projectsClient));
        }

        public async Task<IEnumerable<Tileset>> ListAsync(string projectId, string pointcloudId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo => {
                return await projectsClient.GetItem<IEnumerable<Tileset>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/tilesets", UriKind.Relative), regionInfo.SdsBaseUrl);
            }, projectId);
        }

        /// <summary>
        /// The three ids are placed into the URI path exactly as given.
        /// </summary>
        public async Task<Tileset> GetAsync(string projectId, string pointcloudId, string tilesetId)
        {
            return await projectsClient.RunUsingRegionByProjectId(async regionInfo => {
                return await projectsClient.GetItem<Tileset>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/tilesets/{tilesetId}", UriKind.Relative), regionInfo.SdsBaseUrl);
            }, projectId);
        }
    }
}
