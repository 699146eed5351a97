/*
 * Holds one known reference sphere: its fixed position from the reference list and the location
 * picked for it in a scan, which starts undefined. The residual is derived from the two. Every
 * change to the pick is announced for the measured location, the matched flag and the residual
 * alike. As an OpenGL object it draws a cross at the reference position, red while unmatched and
 * green once matched. When matched it also draws a translucent sphere at the picked location,
 * whose radius the caller must set before drawing.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using JetBrains.Annotations;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Color = System.Windows.Media.Color;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

/// <summary>
///     Represents a particular, known reference point which has been/is supposed to be determined in a calibration
///     measurement
/// </summary>
public class ScanCalibrationReferencePoint : ViewModelBase, IOpenGlObject
{
    /// <summary>
    /// Point3D.Undefined marks "not picked yet"; HasMeasuredLocation and Residual both test this
    /// sentinel.
    /// </summary>
    private Point3D _measuredLocation = Point3D.Undefined;

    private bool _isPickingActive;

    /// <summary>
    ///     Targets require a certain radius to be drawn in OpenGL, but when we know more about the <see cref="OpenGl" />
    ///     context we won't have to expose this property. Loosely coupling things.
    /// </summary>
    private double _openGlSphereRadius;

    private OpenGlSphere? _sphere;

    #region Commands

    private CommandBase? _disableCommand;

    #endregion

    public ScanCalibrationReferencePoint(ReferencePoint rp)
    {
        ArgumentNullException.ThrowIfNull(rp);

        Id = rp.Id;
        ReferencePoint = rp.Point;
    }

    public string Id { get; }

    public Point3D ReferencePoint { get; }
    
    [UsedImplicitly]
    public bool IsPickingActive
    {
        get => _isPickingActive;
        set
        {
            if(_isPickingActive == value)
                return;

            _isPickingActive = value;
            OnPropertyChanged(nameof(IsPickingActive));
        }
    }

    public Point3D MeasuredLocation
    {
        get => _measuredLocation;
        set
        {
            if(_measuredLocation == value)
                return;

            _measuredLocation = value;
            OnPropertyChanged(nameof(MeasuredLocation));

            // Both derived properties depend only on the measured location, so they must be raised
            // here or bindings to them go stale.
            OnPropertyChanged(nameof(HasMeasuredLocation));
            OnPropertyChanged(nameof(Residual));
        }
    }

    public bool HasMeasuredLocation => !MeasuredLocation.IsUndefined;

    /// <summary>
    /// The vector runs from the known reference position to the picked location; it is undefined
    /// until a pick exists.
    /// </summary>
    public Vector3D Residual => !HasMeasuredLocation ? Vector3D.Undefined : new Vector3D(ReferencePoint, MeasuredLocation);

    public double OpenGlSphereRadius
    {
        get => _openGlSphereRadius;
        set
        {
            _openGlSphereRadius = value;

            // Dropping the cached sphere makes the next Draw rebuild it with the new radius; the
            // cross reads the radius live anyway.
            _sphere = null;
        }
    }

    /// <summary>
    /// Resetting to Undefined goes through the setter, so the match flag, residual and parent count
    /// all update and the point is drawn red again.
    /// </summary>
    public CommandBase DisableCommand =>
        _disableCommand ??= new DelegateCommand(_ => MeasuredLocation = Point3D.Undefined, "DisableCommand");

    /// <summary>
    /// The reference point is projected onto the track's local projection and its distance to the
    /// track center there is returned; with no track every point scores 0.
    /// </summary>
    public double DistanceFromTrack(BSplineTrack? track) =>
        track is null
            ? 0.0
            : ((ILocalTrackInfo)track.LocalTrackProjection.Project(ReferencePoint, true)).TrackCenter.Distance(ReferencePoint);

    public override string ToString()
    {
        // Unpicked points show "?" instead of a residual.
        var result = HasMeasuredLocation ? Residual.ToString(4) : "?";

        return $"{Id} at {ReferencePoint}: {result}";
    }

    #region IOpenGlObject

    /// <summary>
    /// Both the crosses and the sphere are shifted by cameraOffset: the cross position is
    /// subtracted here, and the offset is handed to DrawAt for the sphere.
    /// </summary>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        var radius = OpenGlSphereRadius;

        // Draws three axis-parallel lines through p, each 2 × radius long; with radius 0.05 every
        // arm runs from −0.05 to +0.05 around the point.
        void DrawCross(Point3D p)
        {
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
            gl.Begin(BeginMode.Lines);

            gl.Vertex(p.X - radius, p.Y, p.Z);
            gl.Vertex(p.X + radius, p.Y, p.Z);

            gl.Vertex(p.X, p.Y - radius, p.Z);
            gl.Vertex(p.X, p.Y + radius, p.Z);

            gl.Vertex(p.X, p.Y, p.Z - radius);
            gl.Vertex(p.X, p.Y, p.Z + radius);

            gl.End();
        }

        if(HasMeasuredLocation)
        {
            gl.Color(0f, 1f, 0f);
            DrawCross(ReferencePoint - cameraOffset);

            gl.Color(0f, 1f, 0f, 0.25f);
            // The sphere is built lazily and reused across frames until OpenGlSphereRadius
            // changes; its color uses alpha 55 of 255.
            _sphere ??= new OpenGlSphere(radius, Color.FromArgb(55, 0, 255, 0));
            _sphere.DrawAt(MeasuredLocation, gl, cameraOffset);
        }
        else
        {
            gl.Color(1f, 0f, 0f);
            DrawCross(ReferencePoint - cameraOffset);
        }
    }

    #endregion
}
