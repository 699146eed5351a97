using System;
using System.Collections.ObjectModel;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.IO.GedoRecTrackData;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// A measurement dropped on an analysis (DragMeasurementPayload): the tree nodes it links need the
/// WPF runtime, so this follows the part that turns the measurement's synchronization points into
/// registered points of the analysis, projected onto the measurement's track.
/// </summary>
public class MeasurementDropTests
{
    [Fact]
    public void SyncPointJustBeyondTheTrackEndIsProjectedAndNotAddedTwice()
    {
        var data = new RecTrackData(1.435, 1.5, "m1");
        for (var i = 0; i <= 10; i++)
        {
            data.Add(new RecTrackDataRow((i + 1).ToString(), "", 1000 + i, 2000, 300, 1.435, 0, i, Side.Left, Side.Left));
        }
        var track = data.CreateTrack(1);
        var syncPoint = new Point3D(1010.05, 2000.2, 300);
        var registeredPoints = new ObservableCollection<RegisteredPoint>();

        for (var drop = 0; drop < 2; drop++)
        {
            Assert.True(track.TryProjectAndExtrapolate(true, syncPoint, true, 0.1, out ITrackProjectionResult projection));
            var measurement = new RegisteredMeasurement("m1", default(MeasurementReferencePoint), projection, true);
            var registeredPoint = new RegisteredPoint("S1", syncPoint, measurement, DateTime.Now);
            if (!registeredPoints.Contains(registeredPoint))
            {
                registeredPoints.Add(registeredPoint);
            }
        }

        var added = Assert.Single(registeredPoints);
        Assert.Equal("m1", added.Measurement.TrackName);
        Assert.Equal(1010.05, added.Measurement.TrackCenter.X, 3);
        Assert.Equal(2000, added.Measurement.TrackCenter.Y, 3);
    }
}
