/*
 * Turns the counts for one exported line into display values. It builds text for the failed
 * projections, settles an Unknown status from the failure count, and sets Warning and Error flags
 * from the status and the number of vertices that projected.
 */
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    public class LineExportSummary
    {
        public LineExportSummary(int nVertices, int pointExportsFailed, LineExportStatus status, string lineName)
        {
            string failedProjectionString = Localizer.Get("LineExportSummary/None");
            // With 10 vertices, 10 failures give "All", 3 give "3" and 0 give the "None" text; 0
            // vertices with 0 failures also give "All".
            if (nVertices == pointExportsFailed)
            {
                failedProjectionString = Localizer.Get("LineExportSummary/All");
            }
            else
            {
                if (pointExportsFailed != 0)
                {
                    failedProjectionString = pointExportsFailed.ToString();
                }
            }

            // Unknown is settled here: more than 5 failures give FailedToProjectPoints, so 5
            // failures still count as Success and Unknown is never stored.
            if (status == LineExportStatus.Unknown)
            {
                if (pointExportsFailed > 5)
                {
                    status = LineExportStatus.FailedToProjectPoints;
                }
                else
                {
                    status = LineExportStatus.Success;
                }
            }

            this.Status = status;
            this.FailedProjectionString = failedProjectionString;
            this.LineName = lineName;

            // With 10 vertices and 7 failures the status becomes FailedToProjectPoints with 3
            // points left, which is a Warning; with 10 failures none are left, which is an Error;
            // TrackNotFound is always an Error.
            this.Warning = (status == LineExportStatus.FailedToProjectPoints && (nVertices - pointExportsFailed) > 0) ||
                      status == LineExportStatus.Unknown;
            this.Error = (status == LineExportStatus.FailedToProjectPoints && (nVertices - pointExportsFailed) <= 0) ||
                    status == LineExportStatus.TrackNotFound;
        }

        public bool Warning { get; }

        public bool Error { get; }

        public bool Success => Status == LineExportStatus.Success;

        public LineExportStatus Status { get; }

        public string FailedProjectionString { get; }

        public string LineName { get; }
    }
}
