using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Scanner calibration (W1): reference spheres are found in the scans around their surveyed
/// position and the fitted centres calibrate the scanner. The dialog does this in
/// ScanCalibrationViewModel.DetectSphere and CreateCalibrationFor; its view model needs the WPF
/// runtime, so the same calls are made here.
/// </summary>
public class ScanCalibrationTests
{
    private const double Radius = 0.0725;

    private static BSplineTrack StraightTrack()
    {
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
    }

    /// <summary>Scan points on a sphere surface (the half facing the track axis).</summary>
    private static Point3D[] SpherePoints(Point3D center)
    {
        var points = new List<Point3D>();
        for (var i = 1; i < 20; i++)
        {
            var polar = Math.PI * i / 20;
            for (var j = 0; j < 20; j++)
            {
                var azimuth = Math.PI * j / 19 + (center.X < 0 ? -Math.PI / 2 : Math.PI / 2);
                var p = new Point3D(center.X - Radius * Math.Sin(polar) * Math.Sin(azimuth),
                                    center.Y + Radius * Math.Sin(polar) * Math.Cos(azimuth),
                                    center.Z + Radius * Math.Cos(polar));
                points.Add(p);
            }
        }
        return points.ToArray();
    }

    [Fact]
    public void FittedSphereCentresCalibrateTheScannerRotation()
    {
        var track = StraightTrack();
        var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
        var deviceId = geometry.Devices.First().DeviceId;
        var calibration = new ScannerCalibration(geometry, deviceId);
        var axis = new Point3D(0, 100, 0);
        var spheres = new[] { new Point3D(-3, 100, 2), new Point3D(3, 100, 2.5), new Point3D(0.5, 100, 5) };

        foreach (var measurement in new[] { "m1", "m2" })
        {
            for (var i = 0; i < spheres.Length; i++)
            {
                // the scanner sees every sphere turned by 10 mrad about the track axis
                var scanned = spheres[i].RotateAboutPoint(axis, Vector3D.YAxis, 0.01);
                Assert.True(SphereHandler.TryFitSphereIcp(spheres[i], SpherePoints(scanned), Radius, true, 0.005, out var fit));
                Assert.True(fit.Center.Distance(scanned) < 0.001);
                calibration.AddMeasurementPoint(measurement, "S" + i, spheres[i], track, geometry, fit.Center);
            }
        }

        Assert.True(calibration.TryCalibrate());
        Assert.Equal(0.01, Math.Abs(calibration.RotationY), 2);
        Assert.True(calibration.ErrorAfter.Length() < calibration.ErrorBefore.Length());
    }
}
