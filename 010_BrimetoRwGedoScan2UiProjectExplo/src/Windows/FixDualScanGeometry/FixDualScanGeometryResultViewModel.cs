/*
 * Holds the state of the dual-scanner correction: the original geometry and track, the correction
 * mode and one picked point per scanner. It recalculates the corrected geometry whenever the mode
 * or a point changes. Each pick is turned into a point relative to its scanner (device 0 for top,
 * device 1 for bottom), and the pair is passed to the correction calculation. A missing pick or a
 * failed step leaves ModifiedGeometry null, and SelectionIsValid reports exactly that. As an
 * OpenGL object, it draws a green marker per pick and yellow animated dashed lines between the
 * picks, laid out by mode.
 */
using System.Collections.Generic;
using SharpGL;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.FixDualScanGeometry;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry;

public sealed class FixDualScanGeometryResultViewModel : ViewModelBase, IOpenGlObject
{
    private ScanGeometry _modifiedGeometry;
    private OpenGl3DMarker _markerTop;
    private OpenGl3DMarker _markerBot;
    private IOpenGlObject[] _connections;

    /// <summary>
    /// Defaults to Both, so a new instance corrects both scanners until another mode is chosen.
    /// </summary>
    private FixDualScanGeometryMode _correctionMode = FixDualScanGeometryMode.Both;
    private Point3D _pickedPointTop = Point3D.Undefined;
    private Point3D _pickedPointBot = Point3D.Undefined;

    /// <summary>
    /// Undefined is a selectable mode here, not only an unset value; IsTopModified and
    /// IsBotModified show how each mode splits the correction.
    /// </summary>
    public FixDualScanGeometryMode[] AvailableModes { get; } = [FixDualScanGeometryMode.Undefined,
                                                                FixDualScanGeometryMode.Both,
                                                                FixDualScanGeometryMode.Single];

    public FixDualScanGeometryResultViewModel(ScanGeometry scanGeo, BSplineTrack track)
    {
        OriginalGeometry = scanGeo ?? throw new ArgumentNullException(nameof(scanGeo));
        Track = track ?? throw new ArgumentNullException(nameof(track));

        // Only device ids 0 and 1 are accepted; any other id fails construction, and an absent
        // device leaves its localized name null.
        foreach (ScanGeometryDevice device in scanGeo.Devices)
        {
            switch (device.DeviceId)
            {
                case 0:
                    TopDeviceLocalizedConfiguration = Localizer.Get("ScanGeometryConfigName/" + device.ConfigName);
                    break;
                case 1:
                    BottomDeviceLocalizedConfiguration = Localizer.Get("ScanGeometryConfigName/" + device.ConfigName);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scanGeo), scanGeo.NumberOfDevices.ToString());
            }
        }
    }

    public ScanGeometry OriginalGeometry { get; }

    public BSplineTrack Track { get; }

    public string TopDeviceLocalizedConfiguration { get; }

    public string BottomDeviceLocalizedConfiguration { get; }

    public FixDualScanGeometryMode CorrectionMode
    {
        get => _correctionMode;
        // Order matters: the result is recalculated before the connections are rebuilt, because
        // BuildConnections draws nothing unless the new ModifiedGeometry makes SelectionIsValid
        // true.
        set
        {
            _correctionMode = value;
            OnPropertyChanged(nameof(CorrectionMode));
            UpdateResult();
            _connections = BuildConnections().ToArray();
            OnPropertyChanged(nameof(IsTopModified));
            OnPropertyChanged(nameof(IsBotModified));
        }
    }

    /// <summary>
    /// Undefined modifies only the bottom scanner, Single only the top one, and Both modifies both.
    /// </summary>
    public bool IsTopModified => CorrectionMode is not FixDualScanGeometryMode.Undefined;

    public bool IsBotModified => CorrectionMode is not FixDualScanGeometryMode.Single;

    public Point3D PickedPointTop
    {
        get => _pickedPointTop;
        set
        {
            _pickedPointTop = value;

            // A defined point gets a new green marker; an undefined point drops the marker, so
            // Draw skips it.
            _markerTop = value.IsUndefined ? null : CreateMarker(value);
            UpdateResult();
            OnPropertyChanged(nameof(PickedPointTop));
            _connections = BuildConnections().ToArray();
        }
    }

    public Point3D PickedPointBot
    {
        get => _pickedPointBot;
        set
        {
            _pickedPointBot = value;

            _markerBot = value.IsUndefined ? null : CreateMarker(value);
            UpdateResult();
            OnPropertyChanged(nameof(PickedPointBot));
            _connections = BuildConnections().ToArray();
        }
    }

    public ScanGeometry ModifiedGeometry
    {
        get => _modifiedGeometry;
        set
        {
            _modifiedGeometry = value;
            OnPropertyChanged(nameof(ModifiedGeometry));
            OnPropertyChanged(nameof(SelectionIsValid));
        }
    }

    public bool SelectionIsValid => ModifiedGeometry is not null;

    /// <summary>
    /// Any failure sets ModifiedGeometry to null, which turns SelectionIsValid false: a missing
    /// pick, a pick that cannot be related to its scanner, or a correction that cannot be computed.
    /// </summary>
    private void UpdateResult()
    {
        bool canCalculate = TryPrepareCalculation(out PointRelativeToScanner top,
                                                  out PointRelativeToScanner bot);

        if (!canCalculate)
        {
            ModifiedGeometry = null;
            return;
        }

        FixDualScanGeometryMode mode = CorrectionMode;

        ModifiedGeometry = PointRelativeToScanner.TryCalculateCorrection(top,
                                                                         bot,
                                                                         mode,
                                                                         out ScanGeometry modified)
                            ? modified
                            : null;
    }

    private bool TryPrepareCalculation(out PointRelativeToScanner top, out PointRelativeToScanner bot)
    {
        top = null;
        bot = null;

        Point3D pt = PickedPointTop;
        Point3D pb = PickedPointBot;
        if (pt.IsUndefined || pb.IsUndefined)
        {
            return false;
        }

        ScanGeometry geo = OriginalGeometry;
        BSplineTrack track = Track;

        // The top pick is related to device 0 and the bottom pick to device 1, matching the ids
        // checked in the constructor; because of short-circuiting, bot stays null when top fails.
        return PointRelativeToScanner.TryCreate(0, geo, track, pt, out top) &&
               PointRelativeToScanner.TryCreate(1, geo, track, pb, out bot);
    }

    /// <summary>
    /// Markers are drawn before connections; _connections stays null until the first mode or pick
    /// change, hence the empty fallback.
    /// </summary>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        if (gl == null)
        {
            return;
        }

        _markerTop?.Draw(gl, cameraOffset);
        _markerBot?.Draw(gl, cameraOffset);

        foreach (IOpenGlObject o in _connections ?? [])
        {
            o.Draw(gl, cameraOffset);
        }
    }

    private static OpenGl3DMarker CreateMarker(Point3D p)
    {
        GLColor green = new GLColor(0f, 1f, 0f, 1f);

        return new OpenGl3DMarker(p,
                                  null,
                                  0.1f,
                                  0.05f)
        {
            Color = green
        };
    }

    private IEnumerable<IOpenGlObject> BuildConnections()
    {
        Point3D top = PickedPointTop;
        Point3D bot = PickedPointBot;

        if (top.IsUndefined || bot.IsUndefined || !SelectionIsValid)
        {
            yield break;
        }

        // Four-step dash pattern with one step on; minRes of 8 ensures at least two full pattern
        // repeats even on very short lines.
        bool[] pattern = [true, false, false, false];
        int minRes = pattern.Length * 2;

        // Steps scale at 200 per unit of distance: picks 0.3 apart give 60 steps, while picks 0.02
        // apart round to 4 and are raised to 8.
        int res = (int)Math.Round(Point3D.Distance(top, bot) * 200);
        res = (res > minRes) ? res : minRes;

        switch (CorrectionMode)
        {
            // Undefined and Single each draw one line over the full distance, but in opposite
            // directions: from bottom to top for Undefined, and from top to bottom for Single.
            case FixDualScanGeometryMode.Undefined:
                yield return new OpenGlAnimatedDashedLine(bot,
                                                          top,
                                                          pattern,
                                                          dashedSteps: res)
                {
                    R = 255, G = 255, B = 0
                };
                break;
            case FixDualScanGeometryMode.Single:
                yield return new OpenGlAnimatedDashedLine(top,
                                                          bot,
                                                          pattern,
                                                          dashedSteps: res)
                {
                    R = 255, G = 255, B = 0
                };
                break;
            case FixDualScanGeometryMode.Both:
                // Both splits the gap at its midpoint and draws two half lines from each pick
                // inward, each with half the steps, so dash density matches the single-line cases;
                // with res 8, each half gets 4 steps, one pattern length.
                Point3D mid = Point3D.Lerp(top, bot, 0.5);
                yield return new OpenGlAnimatedDashedLine(bot,
                                                          mid,
                                                          pattern,
                                                          dashedSteps: res / 2)
                {
                    R = 255, G = 255, B = 0
                };
                yield return new OpenGlAnimatedDashedLine(top,
                                                          mid,
                                                          pattern,
                                                          dashedSteps: res / 2)
                {
                    R = 255, G = 255, B = 0
                };
                break;
            default:
                // Reached only for a mode value outside the three handled above.
                throw new ArgumentOutOfRangeException();
        }
    }
}
