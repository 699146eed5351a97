/*
 * Lets the user shift a plain orthophoto against fixed overlays and keeps the chosen metric
 * offsets. The constructor loads the image into Image. It renders the scan-section points into a
 * bitmap that becomes the Canvas background, and it binds the arrow keys to commands that change
 * OffsetX or OffsetY by StepSize. After every change, UpdateGui turns the metric offsets into a
 * render translation of Image alone, so the points, axes and clearance polygon stay put while the
 * photo moves under them. OK copies the offsets into the settings and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Editor;

public partial class OrthoPhotoEditorDialog : INotifyPropertyChanged
{
    /// <summary>
    /// The offsets being edited start from the settings' values and reach the settings only through
    /// OkExecute.
    /// </summary>
    private double _offsetX = 0.000, _offsetY = 0.000;
    private double _stepSize = 0.005;
    private ICommand _moveUpCommand, _moveDownCommand, _moveLeftCommand, _moveRightCommand;
    private ICommand _resetCommand;

    private DelegateCommand _okCommand;

    public OrthoPhotoEditorDialog()
    {
        InitializeComponent();
    }

    public OrthoPhotoEditorDialog(OrthoPhotoSettingsViewModel settings, ITrackInfo trackInfo, ScanSectionPoint[] scanSectionPoints, FileInfo imageFile)
    {
        InitializeComponent();

        if (imageFile == null || !imageFile.Exists)
            throw new FileNotFoundException(imageFile?.FullName);

        Owner = Application.Current.MainWindow;

        TrackInfo = trackInfo ?? throw new ArgumentNullException(nameof(trackInfo));
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        DataContext = settings;

        _offsetX = settings.OffsetX;
        _offsetY = settings.OffsetY;

        // BitmapCacheOption.OnLoad decodes the whole image before the stream is disposed at the
        // end of the constructor, so the file is not held open afterwards. IgnoreImageCache makes
        // a reused path load its current content.
        using var fs = imageFile.OpenRead();

        Image.Source = BitmapFrame.Create(fs, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);

        // Only the photo is translated; the Canvas overlay above it has no transform.
        Image.RenderTransform = Translation;

        Canvas.Background = new ImageBrush(CreateOverlayImageSource(settings, scanSectionPoints)) { Stretch = Stretch.Uniform };

        // ActualWidth and ActualHeight are zero until layout, so the geometry is recomputed once
        // the window is loaded and on every resize.
        Loaded += (_, _) => UpdateGui();
        SizeChanged += (_, _) => UpdateGui();

        InputBindings.Add(new KeyBinding(this.MoveUpCommand, Key.Up, ModifierKeys.None));
        InputBindings.Add(new KeyBinding(this.MoveDownCommand, Key.Down, ModifierKeys.None));
        InputBindings.Add(new KeyBinding(this.MoveLeftCommand, Key.Left, ModifierKeys.None));
        InputBindings.Add(new KeyBinding(this.MoveRightCommand, Key.Right, ModifierKeys.None));
    }

    /// <summary>
    /// Plots each section point as one opaque white pixel in a bitmap of the orthophoto's pixel
    /// size, with lateral mapped to x and height to y (downwards). Example: DimensionLeft -2,
    /// DimensionWidth 4 and 800 px wide map lateral 0.5 to (0.5+2)/4*800 = 500. Points outside the
    /// bitmap are skipped, but the int cast truncates toward zero, so a point less than a pixel
    /// beyond the left or top edge still lands in column or row 0.
    /// </summary>
    private static ImageSource CreateOverlayImageSource(OrthoPhotoSettingsViewModel settings, IEnumerable<ScanSectionPoint> scanSectionPoints)
    {
        int imgWidth = settings.ImageWidthPx;
        int imgHeight = settings.ImageHeightPx;

        double dimensionLeft = settings.DimensionLeft;
        double dimensionTop = settings.DimensionTop;
        double dimensionWidth = settings.DimensionWidth;
        double dimensionHeight = settings.DimensionHeight;

        WriteableBitmap writable = new WriteableBitmap(imgWidth, imgHeight, 96, 96, PixelFormats.Bgra32, null);
        writable.Lock();

        foreach (ScanSectionPoint scp in scanSectionPoints)
        {
            int xPx = (int)((scp.Lateral - dimensionLeft) / dimensionWidth * imgWidth);
            int yPx = (int)((dimensionTop - scp.Height) / dimensionHeight * imgHeight);

            if (xPx >= 0 && xPx < imgWidth && yPx >= 0 && yPx < imgHeight)
            {
                // The row offset uses BackBufferStride; the column offset is 4 bytes per Bgra32
                // pixel.
                nint dest = writable.BackBuffer + yPx * writable.BackBufferStride + xPx * 4;
                Marshal.WriteInt32(dest, unchecked((int)0xFFFFFFFF)); // white, full alpha (BGRA)
            }
        }

        writable.AddDirtyRect(new(0, 0, imgWidth, imgHeight));
        writable.Unlock();
        return writable;
    }

    public ITrackInfo TrackInfo { get; }
    public System.Windows.Media.TranslateTransform Translation { get; } = new(0, 0);
    public OrthoPhotoSettingsViewModel Settings { get; }

    public double StepSize
    {
        get => _stepSize;
        set
        {
            // Stored as a magnitude, because the move commands supply the sign.
            _stepSize = Math.Abs(value);
            OnPropertyChanged();
        }
    }

    public double OffsetX
    {
        get => _offsetX;
        set
        {
            _offsetX = value;
            OnPropertyChanged();
        }
    }

    public double OffsetY
    {
        get => _offsetY;
        set
        {
            _offsetY = value;
            OnPropertyChanged();
        }
    }

    public ICommand MoveUpCommand => this._moveUpCommand ??= new DelegateCommand(MoveUpExecute);

    public ICommand MoveDownCommand => this._moveDownCommand ??= new DelegateCommand(MoveDownExecute);

    public ICommand MoveLeftCommand => this._moveLeftCommand ??= new DelegateCommand(MoveLeftExecute);

    public ICommand MoveRightCommand => this._moveRightCommand ??= new DelegateCommand(MoveRightExecute);

    private void MoveUpExecute(object obj)
    {
        OffsetY -= StepSize;
        UpdateGui();
    }

    private void MoveDownExecute(object obj)
    {
        OffsetY += StepSize;
        UpdateGui();
    }

    /// <summary>
    /// Left raises OffsetX, which UpdateGui turns into a negative X translation, so the photo moves
    /// left on screen. Lowering OffsetY with Up likewise moves it up.
    /// </summary>
    private void MoveLeftExecute(object obj)
    {
        OffsetX += StepSize;
        UpdateGui();
    }

    private void MoveRightExecute(object obj)
    {
        OffsetX -= StepSize;
        UpdateGui();
    }

    /// <summary>
    /// Scales metric values to the Image's on-screen size. Example: OffsetX 0.01, uiWidth 800 and
    /// DimensionWidth 4 give Translation.X = -2 px.
    /// </summary>
    private void UpdateGui()
    {
        // calculate visual offset
        double uiWidth = Image.ActualWidth;
        double uiHeight = Image.ActualHeight;
        var set = this.Settings;

        Translation.X = -(OffsetX * uiWidth / set.DimensionWidth);
        Translation.Y = (OffsetY * uiHeight / set.DimensionHeight);

        this.LineHor.X1 = ConvertMetricToPixelX(set.DimensionLeft);
        this.LineHor.X2 = ConvertMetricToPixelX(set.DimensionRight);
        this.LineHor.Y1 = ConvertMetricToPixelY(0);
        this.LineHor.Y2 = ConvertMetricToPixelY(0);
        this.LineVer.X1 = ConvertMetricToPixelX(0);
        this.LineVer.X2 = ConvertMetricToPixelX(0);
        this.LineVer.Y1 = ConvertMetricToPixelY(set.DimensionBottom);
        this.LineVer.Y2 = ConvertMetricToPixelY(set.DimensionTop);
        this.Polygon.Points.Clear();

        // Prefer dynamic clearance; fall back to static.
        double[][]? linearized = set.DynamicClearanceProfile?.GetLinearizedProfileForRendering(TrackInfo.LocalStation) ?? set.ClearanceProfile?.Linearized;
        if (linearized is not null)
        {
            foreach (var p in linearized.Select(s => new Point(ConvertMetricToPixelX(s[0]), ConvertMetricToPixelY(s[1]))))
                Polygon.Points.Add(p);
        }

        // converts metric coordinates to pixel coordinates within the Canvas
        double ConvertMetricToPixelX(double x) => uiWidth * (x - set.DimensionLeft) / set.DimensionWidth;
        double ConvertMetricToPixelY(double y) => uiHeight * (set.DimensionTop - y) / set.DimensionHeight;
    }

    public ICommand ResetCommand => this._resetCommand ??= new DelegateCommand(ResetExecute);

    private void ResetExecute(object obj)
    {
        OffsetX = 0.0;
        OffsetY = 0.0;
        UpdateGui();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

    public ICommand OkCommand => _okCommand ??= new DelegateCommand(OkExecute);

    private void OkExecute(object obj)
    {
        // Cancel or the window's close button never reaches this, so the settings keep their
        // previous offsets.
        Settings.OffsetX = OffsetX;
        Settings.OffsetY = OffsetY;

        DialogResult = true;
    }
}
