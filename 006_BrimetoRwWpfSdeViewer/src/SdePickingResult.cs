/*
 * An immutable record of one mouse pick: the screen position, the ray through it, the hit point if
 * any, the model, and the mouse button and modifiers. Each pick builds a new instance and assigns
 * it to PointCloud3DViewModel.PickingResult; because Equals is not overridden, every new instance
 * counts as a change there.
 */
using System.Windows.Input;
using JetBrains.Annotations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer;

/// <summary>Class encapsulating the results of a <see cref="SdePicking.FindPoint"/> operation.</summary>
public class SdePickingResult
{
    /// <summary>Initializes a new instance of the <see cref="SdePickingResult"/> class.</summary>
    public SdePickingResult([NotNull] PointUV screenPoint, Line3D mouseRay, PickingResult? sdeResult, SdeRenderModel? selectedModel, ModifierKeys modifierKeys, MouseButton mouseButton)
    {
        ScreenPoint = new Point2D(screenPoint.U, screenPoint.V);
        MouseRay = mouseRay;
        // Point is set only for a found hit; otherwise it keeps its default value and only
        // HasPoint marks the miss. HasPoint and HasModel are independent, so a model may come with
        // no point.
        if (sdeResult != null && sdeResult.IsPickingFound)
        {
            HasPoint = true;
            var p = sdeResult.Point3D;
            Point = new Point3D(p.X, p.Y, p.Z);
        }
        else
        {
            HasPoint = false;
        }

        SelectedSdeModel = selectedModel;
        MouseButton = mouseButton;
        ModifierKeys = modifierKeys;
    }

    /// <summary>Gets the screen point relative to the attached <see cref="PointCloud3DView"/>.</summary>
    public Point2D ScreenPoint { get; }

    /// <summary>Gets the ray on that went from the camera through the screen from bottom-left to top-right.</summary>
    public Line3D MouseRay { get; }

    /// <summary>Gets a value indicating whether this instance has point and model.</summary>
    public bool HasPoint { get; }

    /// <summary>Gets the selected point.</summary>
    /// <remarks>Availability depends on <see cref="HasPoint"/> is <see langword="true"/>.</remarks>
    public Point3D Point { get; }

    /// <summary>Gets the modifier key that was pressed during selection.</summary>
    public ModifierKeys ModifierKeys { get; }

    /// <summary>Gets the mouse button that triggered selection.</summary>
    public MouseButton MouseButton { get; }

    /// <summary>Gets a value indicating whether this instance has a model.</summary>
    public bool HasModel => SelectedSdeModel != null;

    /// <summary>Gets the selected SDE model.</summary>
    public SdeRenderModel? SelectedSdeModel { get; }
}
