/*
 * Holds whether ingestion is allowed and the user's validity state for one project.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class ProjectPermission
    {
        public bool IngestionAllowed { get; set; }

        public UserValidity UserValidity { get; set; }
    }
}
