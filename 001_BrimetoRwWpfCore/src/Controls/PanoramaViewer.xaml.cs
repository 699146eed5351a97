/*
 * Shows an image as the texture of a sphere that surrounds a perspective camera at the origin. A
 * mouse press starts a 25 ms timer. While the button is held, the pointer's offset from the press
 * point acts as a turning speed that each tick adds to the stored angles. SetCamera then
 * normalizes those angles and turns them into the look direction. The wheel changes the field of
 * view, and CameraChanged reports the direction after a drag ends or after an image loads.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.EventArguments;
using Point = System.Windows.Point;

namespace Brimeto.Rw.Wpf.Core.Controls;

public partial class PanoramaViewer
{
    public static readonly DependencyProperty ImageFileNameProperty = DependencyProperty.Register(
        nameof(ImageFileName), typeof (string),
        typeof (PanoramaViewer),
        new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.AffectsRender, ImageFileNameChangedCallback));
    private readonly MeshGeometry3D _imageMesh;
    private readonly ImageBrush _imageBrush;

    public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(PanoramaViewer), new PropertyMetadata(false));

    /// <summary>
    /// Angles in degrees. The vertical angle is measured down from straight up, so 90 is level.
    /// </summary>
    private double _horizontalCameraOrientation = 180;

    private double _verticalCameraOrientation = 90;

    /// <summary>
    /// Re-aims the camera only when the new pair differs from the current one. Drags never write
    /// back to Angles, so assigning the same pair again after a drag does nothing.
    /// </summary>
    public static readonly DependencyProperty AnglesProperty = DependencyProperty.Register(
        nameof(Angles), typeof((double, double)), typeof(PanoramaViewer), new PropertyMetadata((0d, 0d), OrientationChangedCallback));
    private double _horizontalCameraSpeed;
    private double _verticalCameraSpeed;
    private Point _mouseClickPosition;
    private readonly DispatcherTimer _timer;
    private bool _isMouseDown;

    public PanoramaViewer()
    {
        InitializeComponent();

        _imageMesh = CreateSphereMesh(40, 20, 10);
        _imageBrush = new ImageBrush { TileMode = TileMode.Tile };

        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(25) };
        _timer.Tick += timer_Tick;
    }

    public void SetCamera(double horizontalCameraOrientation, double verticalCameraOrientation)
    {
        // Wraps by at most one turn: -10 becomes 350 and 370 becomes 10. The vertical clamp keeps
        // the look direction from becoming parallel to the up direction (0,0,1).
        _horizontalCameraOrientation = horizontalCameraOrientation < 0
            ? horizontalCameraOrientation + 360
            : horizontalCameraOrientation > 360
                ? horizontalCameraOrientation - 360
                : horizontalCameraOrientation;
        _verticalCameraOrientation = verticalCameraOrientation < 0.01
            ? 0.01
            : verticalCameraOrientation > 179.99
                ? 179.99
                : verticalCameraOrientation;

        double theta = Angle.FromDeg(_horizontalCameraOrientation).Rad;
        double phi = Angle.FromDeg(_verticalCameraOrientation).Rad;
        camera.LookDirection = GetNormal(theta, phi);
    }

    public void SetFieldOfView(double fieldOfView)
    {
        camera.FieldOfView = fieldOfView;
    }

    public string ImageFileName
    {
        get => (string) GetValue(ImageFileNameProperty);
        set => SetValue(ImageFileNameProperty, value);
    }

    public (double, double) Angles
    {
        get => ((double,double)) GetValue(AnglesProperty);
        set => SetValue(AnglesProperty, value);
    }

    public bool IsBusy
    {
        get => (bool) GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }
        
    public event EventHandler<LookingDirectionEventArgs> CameraChanged;

    private void timer_Tick(object sender, EventArgs e)
    {
        if (_isMouseDown is false)
        {
            return;
        }

        // Each tick adds the pixel offset divided by 50. A pointer 100 pixels right of the press
        // point turns the view 2 degrees per tick, or 80 degrees per second.
        _horizontalCameraOrientation += _horizontalCameraSpeed / 50;
        _verticalCameraOrientation += _verticalCameraSpeed / 50;
        SetCamera(_horizontalCameraOrientation, _verticalCameraOrientation);
    }

    private static void ImageFileNameChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((PanoramaViewer) d).SetImage((string) e.NewValue);

    private static void OrientationChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((PanoramaViewer) d).SetOrientation(((double, double)) e.NewValue);

    private static Point3D GetPosition(double theta, double phi, double radius)
    {
        // Produces X = sin(theta)sin(phi), Y = cos(theta)sin(phi) and Z = cos(phi). The start
        // angles of 180 and 90 degrees give (0, -1, 0).
        double z = radius * Math.Sin(theta) * Math.Sin(phi);
        double y = radius * Math.Cos(phi);
        double x = radius * Math.Cos(theta) * Math.Sin(phi);
        return new Point3D(z, x, y);
    }

    private static Vector3D GetNormal(double theta, double phi) => (Vector3D) GetPosition(theta, phi, 1);

    /// <summary>
    /// Theta of pi and phi of pi/2 land on (0.5, 0.5), the centre of the image.
    /// </summary>
    private static Point GetTextureCoordinate(double theta, double phi)
        => new(theta / (2 * Math.PI), phi / Math.PI);

    private static MeshGeometry3D CreateSphereMesh(int tDiv, int pDiv, double radius)
    {
        // Builds a grid of (pDiv+1) by (tDiv+1) vertices. The first and last columns share
        // positions but carry U values of 0 and 1, so the texture does not wrap back at the seam.
        // With 40 and 20 divisions this gives 861 vertices and 1600 triangles.
        double thetaInc = Angle.FromDeg(360).Rad / tDiv;
        double phiInc = Angle.FromDeg(180).Rad / pDiv;

        var mesh = new MeshGeometry3D();

        for (var i = 0; i <= pDiv; i++)
        {
            double phi = i * phiInc;
            for (var j = 0; j <= tDiv; j++)
            {
                double theta = j * thetaInc;
                mesh.Positions.Add(GetPosition(theta, phi, radius));
                mesh.Normals.Add(GetNormal(theta, phi));
                mesh.TextureCoordinates.Add(GetTextureCoordinate(theta, phi));
            }
        }

        for (var i = 0; i < pDiv; i++)
        {
            for (var j = 0; j < tDiv; j++)
            {
                int p00 = j;
                int p01 = j + 1;
                // y0 and y1 are the first indices of rows i and i+1.
                int y0 = i * (tDiv + 1);
                int y1 = (i + 1) * (tDiv + 1);
                mesh.TriangleIndices.Add(p00 + y0);
                mesh.TriangleIndices.Add(p00 + y1);
                mesh.TriangleIndices.Add(p01 + y0);
                mesh.TriangleIndices.Add(p01 + y0);
                mesh.TriangleIndices.Add(p00 + y1);
                mesh.TriangleIndices.Add(p01 + y1);
            }
        }

        mesh.Freeze();
        return mesh;
    }

    private async Task SetImage(string imageFileName)
    {
        // The property callback does not await this method. IsBusy is reset in finally even if
        // loading throws.
        IsBusy = true;
        _imageBrush.ImageSource = null;
        try
        {
            BitmapImage image = await Task.Run(() => LoadBitmap(imageFileName));

            // If a newer file name was set during the load, the stale image is dropped.
            if (ImageFileName != imageFileName)
            {
                return;
            }

            model.Children.Clear();

            _imageBrush.ImageSource = image;

            var visual = new ModelVisual3D
                         {
                             Content = new GeometryModel3D(
                                 _imageMesh,
                                 new DiffuseMaterial(_imageBrush)
                             )
                         };
            model.Children.Add(visual);

            RaiseCameraChanged();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static BitmapImage LoadBitmap(string fileName)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad decodes the whole file inside EndInit, on the worker thread. Freezing the bitmap
        // lets the UI thread use it afterwards.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(fileName);
        image.EndInit();
        image.Freeze();
        return image;
    }

    private void SetOrientation((double,double) angles)
    {
        (double horizontalAngle, double verticalAngle) = angles;
        SetCamera(horizontalAngle, verticalAngle);
    }

    private void Viewport_MouseMove(object sender, MouseEventArgs e)
    {
        if (_isMouseDown is false)
        {
            return;
        }

        // Holding the pointer still away from the press point keeps the view turning.
        _horizontalCameraSpeed = Mouse.GetPosition(viewport).X - _mouseClickPosition.X;
        _verticalCameraSpeed = Mouse.GetPosition(viewport).Y - _mouseClickPosition.Y;
    }

    private void Viewport_MouseDown(object sender, MouseButtonEventArgs e)
    {
        _isMouseDown = true;
        Cursor = Cursors.SizeAll;
        _mouseClickPosition = Mouse.GetPosition(viewport);
        _horizontalCameraSpeed = _verticalCameraSpeed = 0;
        _timer.Start();
    }

    private void Viewport_MouseUp(object sender, MouseButtonEventArgs e)
    {
        _isMouseDown = false;
        Cursor = Cursors.Arrow;
        _timer.Stop();
        RaiseCameraChanged();
    }

    private void RaiseCameraChanged()
    {
        var distance = new LookingDirectionEventArgs(LookingDirectionAngles.AnglesToVector(_horizontalCameraOrientation, _verticalCameraOrientation));
        CameraChanged?.Invoke(this, distance);
    }

    private void Viewport_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // A wheel notch of 120 changes the field of view by 1.2 degrees, and scrolling forward
        // zooms in.
        camera.FieldOfView -= e.Delta / 100d;
        camera.FieldOfView = camera.FieldOfView < 1 ? 1 : camera.FieldOfView > 140 ? 140 : camera.FieldOfView;
    }
}
