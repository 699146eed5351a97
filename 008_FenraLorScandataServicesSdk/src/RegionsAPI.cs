/*
 * Exposes region listing and project-to-region lookup on top of ProjectsClient, sending both
 * global requests through RunUsingAnyRegion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class RegionsAPI : IRegionsAPI
    {
        private readonly ProjectsClient projectsClient;

        public RegionsAPI(ProjectsClient projectsClient)
        {
            this.projectsClient = projectsClient ?? throw new ArgumentNullException(nameof(projectsClient));
        }

        /// <summary>
        /// Lists the available regions for the currently authenticated user.
		/// </summary>
        public Task<IEnumerable<Region>> ListAsync()
        {
            // The executor ignores its region argument, so the request goes to the configured base
            // URI. RunUsingAnyRegion still fetches or reuses the cached list and throws if the
            // list has no region, and this fresh result is not cached.
            return Task.Run(async () =>
            {
                // This case is where we want to run on ANY region just so we can get the available regions list independent of the CONNECT REGION
                var regions = await projectsClient.RunUsingAnyRegion(_ => projectsClient.GetItem<IEnumerable<ScanDataProjectRegion>>(new Uri("global/regions", UriKind.Relative)));

                // A null response and an empty response both become an empty sequence.
                if (regions == null || !regions.Any())
                {
                    return Enumerable.Empty<Region>();
                }

                // The projection is lazy and runs again each time the caller enumerates it.
                return regions.Select(a => new Region { BaseUrl = a.SdsBaseUrl, Location = a.SdsRegionCode });
            });
        }

        /// <summary>
        /// Matches a project to its region using the Global Data API
        /// </summary>
        public Task<ScanDataProjectRegion> GetAsync(string projectId)
        {
            // No specific CONNECT REGION is being requested here.  We can run on any region
            return projectsClient.RunUsingAnyRegion(_ => projectsClient.GetItem<ScanDataProjectRegion>(new Uri($"global/projects/{projectId}", UriKind.Relative)));
        }
    }
}
