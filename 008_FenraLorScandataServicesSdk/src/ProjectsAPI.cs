/*
 * Implements project operations on top of ProjectsClient, which runs each HTTP call against a
 * regional endpoint chosen by one of its RunUsing helpers. Creating a tenancy reads the full
 * listing to find the project's ConnectRegion, posts the creation request with that region, then
 * records it with UpdateRegionByProjectId. Get and Remove route by project id through
 * RunUsingRegionByProjectId, and a successful Remove clears that record. Listing queries all
 * regions and merges the results, while permission and quota reads take the first region that
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class ProjectsAPI : IProjectsAPI {
        private readonly ProjectsClient projectsClient;
        public ProjectsAPI(ProjectsClient projectsClient) {
            this.projectsClient = projectsClient != null ? projectsClient : throw new ArgumentNullException(nameof (projectsClient));
        }

        public Task<Project> AddAsync(string projectId) {
            return Task.Run(async () => {
                IEnumerable<Project> projects = await projectsClient.RunUsingAnyRegion<IEnumerable<Project>>(region => projectsClient.GetItem<IEnumerable<Project>>(new Uri("projects", UriKind.Relative), region.SdsBaseUrl));
                // SingleOrDefault throws if the listing holds the id twice; if the id is absent,
                // currentProject is null and reading ConnectRegion below throws.
                Project currentProject = projects.SingleOrDefault(m => m.Id == projectId);
                ProjectTenancyCreationRequest tenancyCreationRequest = new ProjectTenancyCreationRequest {
                    ProjectId = projectId,
                    ProjectLocation = currentProject.ConnectRegion
                };
                Project project = await projectsClient.RunUsingAnyRegion<Project>(region => projectsClient.PostItem<ProjectTenancyCreationRequest, Project>(new Uri("projects", UriKind.Relative), tenancyCreationRequest, region.SdsBaseUrl), currentProject.ConnectRegion);
                // Runs only after the post succeeds, so later id-routed calls pass the region
                // where the tenancy was just created.
                await projectsClient.UpdateRegionByProjectId(projectId, currentProject.ConnectRegion);
                return project;
            });
        }

        public Task<Project> GetAsync(string projectId) {
            return Task.Run(async () => {
                Project project = await projectsClient.RunUsingRegionByProjectId<Project>(region => projectsClient.GetItem<Project>(new Uri("projects/" + projectId, UriKind.Relative), region.SdsBaseUrl), projectId);
                // A null result from the id-routed lookup falls back to scanning the full listing,
                // which also finds projects that have no tenancy record.
                if (project != null)
                    return project;
                return (await projectsClient.RunUsingAnyRegion<IEnumerable<Project>>(region => projectsClient.GetItem<IEnumerable<Project>>(new Uri("projects", UriKind.Relative), region.SdsBaseUrl))).SingleOrDefault(m => m.Id == projectId);
            });
        }

        public async Task<IEnumerable<Project>> ListAsync(string nameLike = null) {
            // For example, "scan" gives "projects/?nameLike=scan", and null or empty gives
            // "projects/".
            string nameFilter = string.IsNullOrEmpty(nameLike) ? string.Empty : "?nameLike=" + Uri.EscapeDataString(nameLike);
            List<Project> outFinal = (await projectsClient.RunUsingAllRegions<IEnumerable<Project>>(region => projectsClient.GetItem<IEnumerable<Project>>(new Uri("projects/" + nameFilter, UriKind.Relative), region.SdsBaseUrl))).SelectMany(projects => projects, (projects, project) => project)
                .Aggregate(new
            {
                orderedIds = new List < string > (),
                projectsDict = new Dictionary<string, Project>()
            },
                (seed, p) => {
                    // The first occurrence of an id fixes its position in the output. A later
                    // duplicate replaces the stored one only when it has a tenancy. For example,
                    // if region A returns P1 without a tenancy and region B returns P1 with one,
                    // the result has a single P1 in A's slot holding B's object.
                    if (seed.projectsDict.ContainsKey(p.Id)) {
                        if (p.HasTenancy)
                            seed.projectsDict[p.Id] = p;
                    }
                    else {
                        seed.orderedIds.Add(p.Id);
                        seed.projectsDict.Add(p.Id, p);
                    }
                    return seed;
                }, seed => seed.orderedIds.Select(i => seed.projectsDict[i]))
                .ToList();
            return outFinal;
        }

        public Task<IEnumerable<Project>> ListByRegionAsync(string region, string nameLike = null) {
            if (string.IsNullOrEmpty(region))
                throw new ArgumentNullException(nameof (region));
            string nameFilter = string.IsNullOrEmpty(nameLike) ? string.Empty : "?nameLike=" + Uri.EscapeDataString(nameLike);
            // The caller's region is passed as the second argument, unlike ListAsync, which
            // queries every region.
            return projectsClient.RunUsingAnyRegion(
                a => projectsClient.GetItem<IEnumerable<Project>>(new Uri("projects/" + nameFilter, UriKind.Relative), a.SdsBaseUrl),
                region);
        }

        public async Task<bool> RemoveAsync(string projectId) {
            // Only 200 counts as success, so any other status, including other 2xx codes, returns
            // false and keeps the region record.
            if ((await projectsClient.RunUsingRegionByProjectId(region => projectsClient.DeleteItemResult(new Uri("projects/" + projectId, UriKind.Relative), region.SdsBaseUrl), projectId)).StatusCode == HttpStatusCode.OK) {
                await projectsClient.ClearRegionByProjectId(projectId);
                return true;
            }
            return false;
        }

        public Task<UserValidity> IsUserAuthorizedAsync(string projectId) {
            return Task.Run(async () => {
                try {
                    ProjectPermission response = await projectsClient.RunUsingAnyRegion(region => projectsClient.GetItem<ProjectPermission>(new Uri("permissions?projectId=" + projectId, UriKind.Relative), region.SdsBaseUrl));
                    if (response == null)
                        return UserValidity.ValidationFailed;
                    // When ingestion is allowed, the result is Valid whatever UserValidity says.
                    // Otherwise the server's own UserValidity is passed on.
                    return !response.IngestionAllowed ? response.UserValidity : UserValidity.Valid;
                }
                catch {
                    // Every exception maps to ValidationFailed, so this method does not surface
                    // errors to callers.
                    return UserValidity.ValidationFailed;
                }
            });
        }

        public Task<ProjectQuota> GetQuotaAsync(string projectId) {
            return Task.Run(async () => {
                IEnumerable<ProjectQuota> response = await projectsClient.RunUsingAnyRegion(region => projectsClient.GetItem<IEnumerable<ProjectQuota>>(new Uri("quotas?projectId=" + projectId, UriKind.Relative), region.SdsBaseUrl));
                // Only the first quota is returned, and an empty list gives null.
                return response.FirstOrDefault();
            });
        }
    }
}
