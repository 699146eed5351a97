/*
 * Checks that WrappedProgessCallBack maps an inner report into a slice of the outer range and
 * passes indeterminate reports on unchanged in kind.
 */
using System;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class WrappedProgessCallBackTests
{
    private sealed class LastReport : IProgress<ProgressInfo>
    {
        public ProgressInfo Value { get; private set; }

        public void Report(ProgressInfo value) => Value = value;
    }

    [Fact]
    public void IndeterminateReportStaysIndeterminateInTheOuterRange()
    {
        var outer = new LastReport();
        var wrapped = new WrappedProgessCallBack(50, 0.5, outer);

        // With 50 and 0.5, an inner 40 becomes 50 + 40 × 0.5 = 70.
        wrapped.Report(new ProgressInfo(40));
        Assert.Equal(70, outer.Value.Progress);

        wrapped.Report(new ProgressInfo("Deleting"));
        Assert.True(outer.Value.IsIndeterminate);
    }
}
