/*
 * Reads and writes the scanner stations of one point cloud through the shared project client.
 * Every call goes through RunUsingRegionByProjectId, which supplies a region whose SdsBaseUrl the
 * relative stations URI is resolved against. An update runs in two steps, in this order: a PUT
 * with an empty array, then AddStationsAsync, which posts the given stations in batches of 1000
 * and collects the returned stations in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Implementation of <see cref="IStationsAPI"/>
    /// </summary>
    internal class StationsAPI : IStationsAPI
    {
        private readonly ProjectsClient projectsClient;

        public StationsAPI(ProjectsClient projectsClient)
        {
            this.projectsClient = projectsClient ??
                throw new ArgumentNullException(nameof(projectsClient));
        }

        /// <summary>
        /// pageIndex and pageSize go into the query string unchanged; the defaults request the
        /// first page of 100 stations.
        /// </summary>
        public Task<PageData<Station>> ListStationsAsync(string projectId, string pointcloudId, int pageIndex = 0, int pageSize = 100) =>
            projectsClient
            .RunUsingRegionByProjectId(async regionInfo => {
                return await projectsClient.GetItem<PageData<Station>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/stations?pageIndex={pageIndex}&pageSize={pageSize}", UriKind.Relative), regionInfo.SdsBaseUrl);
            }, projectId);

        public async Task<IEnumerable<Station>> UpdateStationsAsync(string projectId, string pointcloudId, IEnumerable<StationCreateRequest> stationCreateRequest)
        {
            // Delete all data first
            await projectsClient
                .RunUsingRegionByProjectId(async regionInfo => {
                    // Sending an empty array replaces the station set with nothing, which clears
                    // it before the add. The response is awaited but discarded.
                    return await projectsClient.PutItem<IEnumerable<StationCreateRequest>, IEnumerable<Station>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/stations", UriKind.Relative), Array.Empty<StationCreateRequest>(), regionInfo.SdsBaseUrl);
                }, projectId);

            // Then, add all given stations
            return await AddStationsAsync(projectId, pointcloudId, stationCreateRequest);
        }

        public async Task<IEnumerable<Station>> AddStationsAsync(string projectId, string pointcloudId, IEnumerable<StationCreateRequest> stationCreateRequest)
        {
            List<Station> stations = new List<Station>();

            // Insert the data in 1000 elements chuncks since SDS service doesnt handle bulks of more than 1000
            const int batchSize = 1000;
            // Count() is evaluated again on each pass, so the input is enumerated repeatedly. For
            // example, 2500 requests give i = 0, 1000 and 2000, which yields batches of 1000, 1000
            // and 500. Empty input sends no request and returns an empty list.
            for (var i = 0; i < stationCreateRequest.Count(); i += batchSize)
            {
                IEnumerable<StationCreateRequest> batch = stationCreateRequest.Skip(i).Take(batchSize);

                // Each batch is awaited before the next one starts, so results stay in input
                // order. An exception in one batch ends the loop, and stations from earlier
                // batches remain added.
                var stationsBatch = await projectsClient.RunUsingRegionByProjectId(async regionInfo =>
                {
                    return await projectsClient.PostItem<IEnumerable<StationCreateRequest>, IEnumerable<Station>>(new Uri($"projects/{projectId}/pointclouds/{pointcloudId}/stations", UriKind.Relative), batch, regionInfo.SdsBaseUrl);
                }, projectId);
                stations.AddRange(stationsBatch);
            }

            return stations;
        }
    }
}
