/*
 * Stand-in for the SDE engine binding's renderer types (View, Camera, render List, pickers,
 * PointUV, FilterByFence). The renderer is not rebuilt: a View renders nothing and its pickers
 * find nothing; the camera keeps its projection and computes its look-at matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    /// <summary>A screen point in pixels.</summary>
    public sealed class PointUV
    {
        public PointUV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public enum SdeBufferType
    {
        SdeBufferTypeUInt8U24 = 0,
    }

    public enum SdePickerStrategy
    {
        SdePickerStrategyPreferGreaterZ = 1,
    }

    public sealed class Camera
    {
        public PerspectiveProperty PerspectiveRightHanded { get; set; }

        public OrthographicProperty OrthographicRightHanded { get; set; }

        public MatrixGl MatrixGlInMeter { get; } = new MatrixGl();

        /// <summary>Sets the model-view matrix (column-major, as OpenGL loads it) looking from eye to target.</summary>
        public void LookAtRightHanded(Point3D eye, Point3D target, Vector3D up)
        {
            double fx = target.X - eye.X, fy = target.Y - eye.Y, fz = target.Z - eye.Z;
            Normalize(ref fx, ref fy, ref fz);
            double sx = fy * up.Z - fz * up.Y, sy = fz * up.X - fx * up.Z, sz = fx * up.Y - fy * up.X;
            Normalize(ref sx, ref sy, ref sz);
            double ux = sy * fz - sz * fy, uy = sz * fx - sx * fz, uz = sx * fy - sy * fx;
            MatrixGlInMeter.ModelView =
            [
                sx, ux, -fx, 0,
                sy, uy, -fy, 0,
                sz, uz, -fz, 0,
                -(sx * eye.X + sy * eye.Y + sz * eye.Z), -(ux * eye.X + uy * eye.Y + uz * eye.Z), fx * eye.X + fy * eye.Y + fz * eye.Z, 1,
            ];
        }

        private static void Normalize(ref double x, ref double y, ref double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length > 0)
            {
                x /= length;
                y /= length;
                z /= length;
            }
        }

        public sealed class MatrixGl
        {
            public double[] ModelView { get; internal set; } = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1];
        }

        public sealed class PerspectiveProperty
        {
            public PerspectiveProperty(double fieldOfView, double aspectRatio, double nearPlane, double farPlane)
            {
                FieldOfView = fieldOfView;
                AspectRatio = aspectRatio;
                NearPlane = nearPlane;
                FarPlane = farPlane;
            }

            internal double FieldOfView { get; }
            internal double AspectRatio { get; }
            internal double NearPlane { get; }
            internal double FarPlane { get; }
        }

        public sealed class OrthographicProperty
        {
            public OrthographicProperty(double height, double aspectRatio, double nearPlane, double farPlane)
            {
                Height = height;
                AspectRatio = aspectRatio;
                NearPlane = nearPlane;
                FarPlane = farPlane;
            }

            internal double Height { get; }
            internal double AspectRatio { get; }
            internal double NearPlane { get; }
            internal double FarPlane { get; }
        }
    }

    /// <summary>The models the renderer draws.</summary>
    public sealed class List
    {
        public List()
        {
        }

        public List(IEnumerable<Model> models)
        {
            Models.AddRange(models ?? Enumerable.Empty<Model>());
        }

        internal List<Model> Models { get; } = new();

        public void Add(Model model) => Models.Add(model);

        /// <summary>Points of all models in the list.</summary>
        public long PointCount => Models.Sum(m => m.PointCount);
    }

    public sealed class PickingResult
    {
        public bool IsPickingFound { get; internal set; }
        public Point3D Point3D { get; internal set; }
    }

    public sealed class SelectionResult
    {
        public bool IsSelectionFound { get; internal set; }
        public Model FoundModel { get; internal set; }
    }

    public sealed class AperturePointPicker
    {
        public AperturePointPicker(PointUV screenPoint)
        {
            ScreenPoint = screenPoint;
        }

        internal PointUV ScreenPoint { get; }
        public int Size { get; set; }
        public SdePickerStrategy Strategy { get; set; }
        public PickingResult PickingResult { get; internal set; } = new PickingResult();
    }

    public sealed class ApertureModelPicker
    {
        public ApertureModelPicker(PointUV screenPoint)
        {
            ScreenPoint = screenPoint;
        }

        internal PointUV ScreenPoint { get; }
        public int Size { get; set; }
        public SelectionResult SelectResult { get; internal set; }
    }

    /// <summary>A render target; the renderer is not rebuilt, so it draws nothing and picks nothing.</summary>
    public sealed class View : IDisposable
    {
        public View(int width, int height, long videoMemorySize, SdeBufferType bufferType, int index)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        internal SdeColorMode DefaultColorMode { get; private set; }
        internal SdeShadingMode ShadingMode { get; private set; }
        internal Color BackgroundColor { get; private set; }

        public void SetDefaultColorMode(SdeColorMode colorMode) => DefaultColorMode = colorMode;

        public void SetShadingMode(SdeShadingMode shadingMode) => ShadingMode = shadingMode;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void Render(Camera camera, List renderList, ref int[] colorBuffer, ref int[] depthBuffer)
        {
        }

        public bool IsRenderComplete() => true;

        public void Pick(AperturePointPicker picker) => picker.PickingResult = new PickingResult();

        public void Pick(ApertureModelPicker picker) => picker.SelectResult = new SelectionResult();

        public void Dispose()
        {
        }
    }

    /// <summary>Keeps the points whose screen position lies inside a fence; needs the renderer, which is not rebuilt.</summary>
    public sealed class FilterByFence : Filter
    {
        public FilterByFence(IEnumerable<PointUV> fence, Camera camera)
        {
            Fence = fence?.ToArray() ?? throw new ArgumentNullException(nameof(fence));
            Camera = camera;
        }

        internal PointUV[] Fence { get; }
        internal Camera Camera { get; }

        internal override SdeCallbackResult Apply(ArraySegment<SdePoint> chunk, bool[] pass) =>
            throw Database.NotAvailable("Filtering by a screen fence");
    }
}
