/*
 * Reports a project's storage quota and the usage by the project and by the whole account, all in
 * bytes. A Quota of -1 means there is no quota, so any comparison of usage against it must handle
 * that value first.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class ProjectQuota
    {
        /// <summary>
        /// Gets the quota available for a project, measured in Bytes (B). A value of -1 indicates no quota.
        /// </summary>
        public long Quota { get; set; }

        /// <summary>
        /// Gets the total quota used by an account, measured in Bytes (B).
        /// </summary>
        public long QuotaUsedByAccount { get; set; }

        /// <summary>
        /// Gets the total quota used by a project, measured in Bytes (B).
        /// </summary>
        public long QuotaUsedByProject { get; set; }

    }
}
