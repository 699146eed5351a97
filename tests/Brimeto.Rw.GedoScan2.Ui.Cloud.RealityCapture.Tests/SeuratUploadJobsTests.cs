/*
 * Checks the upload collection's progress figures as jobs are added, updated and cleared, and
 * checks which job state turns its status reason into an error message. The Execution helper
 * builds a job record whose status update reason is always "reason".
 */
using Brimeto.Callarel.Activities;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Tests;

public class SeuratUploadJobsTests
{
    private static Execution Execution(string id, ExecutionStatus status, int progress)
        => new() { Id = id, Status = status, Progress = progress, StatusUpdateReason = "reason" };

    [Fact]
    public void OverallProgressCountsActiveJobsOnlyAndFollowsUpdates()
    {
        var collections = new SeuratUploadCollections();
        var running = new SeuratUploadJobViewModel(Execution("a", ExecutionStatus.Executing, 40));
        collections.Uploads.Add(running);
        collections.Uploads.Add(new SeuratUploadJobViewModel(Execution("b", ExecutionStatus.Queued, 10)));
        collections.Uploads.Add(new SeuratUploadJobViewModel(Execution("c", ExecutionStatus.Finished, 100)));

        // Only the executing job and the queued job count: Progress is 40 + 10 = 50, and
        // TotalProgress is 100 for each of the two jobs, which gives 200. The finished job is left
        // out.
        Assert.Equal(50, collections.Progress);
        Assert.Equal(200, collections.TotalProgress);

        var updated = Execution("a", ExecutionStatus.Executing, 70);
        // The progress changed from 40 to 70, so the job reports that it needs an update.
        Assert.True(running.NeedsUpdate(updated));
        running.UpdateProperties(updated);
        // The collection follows the job's change without being told: 70 + 10 = 80.
        Assert.Equal(80, collections.Progress);

        collections.Uploads.Clear();
        // With no jobs left, Progress is 0 while TotalProgress is 100, not 0.
        Assert.Equal(0, collections.Progress);
        Assert.Equal(100, collections.TotalProgress);
    }

    [Fact]
    public void OnlyAFailedJobShowsItsReasonAsError()
    {
        // A failed job gives its reason as the error message. A cancelled job with the same reason
        // gives null.
        Assert.Equal("reason", new SeuratUploadJobViewModel(Execution("a", ExecutionStatus.Failed, 0)).ErrorMessage);
        Assert.Null(new SeuratUploadJobViewModel(Execution("b", ExecutionStatus.Cancelled, 0)).ErrorMessage);
    }
}
