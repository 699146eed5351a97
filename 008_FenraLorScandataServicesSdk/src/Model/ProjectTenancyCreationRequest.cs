/*
 * Carries a project id and the location to create its tenancy in. Both are nullable, and nothing
 * here checks them.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class ProjectTenancyCreationRequest
    {
        /// <summary>
        /// Project Id.
        /// </summary>
        public string? ProjectId { get; set; }

        /// <summary>
        /// Project location.
        /// </summary>
        public string? ProjectLocation { get; set; }

    }
}
