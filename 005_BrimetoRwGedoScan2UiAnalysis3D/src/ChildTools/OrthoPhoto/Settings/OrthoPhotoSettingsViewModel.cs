/*
 * Holds the ortho photo settings as one app-wide singleton, loaded from the app settings string
 * when it is created and written back by SaveSettings. Editing goes through a separate copy:
 * GetCopyForEditorOnly clones the singleton, the UI changes and validates that copy, and
 * SetValuesFromEditorCopy pushes it back through the public setters so change notifications fire
 * on the singleton. The four edge distances and the pixel size are stored; widths, heights and
 * pixel counts are derived from them, and each setter announces everything derived from it. The
 * validator defines the valid ranges, and several members refuse to act while errors exist.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using FluentValidation;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;

public sealed class OrthoPhotoSettingsViewModel : ValidatableViewModelBase<OrthoPhotoSettingsViewModel>
{
    private double _dimensionLeft = -3;
    private double _dimensionRight = 3;
    private double _dimensionBottom = -1;
    private double _dimensionTop = 7;
    /// <summary>
    /// Default pixel size; with the default 6 by 8 extent it gives 6 / (2.5 / 506.25) = 1215 by
    /// 1620 pixels.
    /// </summary>
    private double _pixelSize = 2.5 / 506.25;
    private bool _drawClearance = false;
    private bool _drawCoordinateSystem = false;
    /// <summary>
    /// Stored choice to show the extra file; it only takes effect while an overlay is drawn, see
    /// DisplayExtraFile.
    /// </summary>
    private bool _displayExtraFile = true;
    private double _offsetX = 0;
    private double _offsetY = 0;
    private string? _baseDirectory;
    private string? _name;
    private IClearanceProfile? _clearanceProfile;
    private IDynamicClearanceProfile? _dynamicClearanceProfile;

    /// <summary>
    /// Created on first use of the type; the private constructor loads the persisted values.
    /// </summary>
    public static OrthoPhotoSettingsViewModel Instance { get; } = new OrthoPhotoSettingsViewModel();

    private OrthoPhotoSettingsViewModel()
    {
        LoadSettings();
    }

    public OrthoPhotoSettingsViewModel GetCopyForEditorOnly()
    {
        // Always copies Instance, whichever object this is called on.
        return new OrthoPhotoSettingsViewModel(Instance);
    }

    /// <summary>
    /// Creates a copy for editing purposes. Private access since this should NEVER be used as normal instance.
    /// </summary>
    /// <exception cref="System.ArgumentException"></exception>
    /// <exception cref="System.InvalidOperationException"></exception>
    private OrthoPhotoSettingsViewModel(OrthoPhotoSettingsViewModel singletonInstance)
    {
        // Reference comparison: only the singleton itself may be copied, and it must have no
        // validation errors at that moment.
        if (singletonInstance == null || singletonInstance != Instance)
        {
            throw new ArgumentException(string.Empty, nameof(singletonInstance));
        }
        if (singletonInstance.HasErrors)
        {
            throw new InvalidOperationException();
        }

        // Offsets and clearance profiles are not copied and keep their defaults in the editor
        // copy.
        _baseDirectory = singletonInstance._baseDirectory;
        _name = singletonInstance._name;
        _dimensionLeft = singletonInstance._dimensionLeft;
        _dimensionRight = singletonInstance._dimensionRight;
        _dimensionBottom = singletonInstance._dimensionBottom;
        _dimensionTop = singletonInstance._dimensionTop;
        _pixelSize = singletonInstance._pixelSize;
        _drawClearance = singletonInstance.DrawClearance;
        _drawCoordinateSystem = singletonInstance.DrawCoordinateSystem;
        _displayExtraFile = singletonInstance._displayExtraFile;
    }

    public void SetValuesFromEditorCopy(OrthoPhotoSettingsViewModel copy)
    {
        // Must be called on the singleton with a valid editor copy, as the dialog's OK handler
        // does.
        if (copy == null || copy == Instance)
        {
            throw new ArgumentException(string.Empty, nameof(copy));
        }
        if (this != Instance)
        {
            throw new InvalidOperationException("can only set values on singleton");
        }
        if (copy.HasErrors)
        {
            throw new InvalidOperationException();
        }

        // Assigning through the properties rather than the fields raises change notifications on
        // the singleton; the extra-file choice passes the stored field, not the combined getter.
        BaseDirectory = copy.BaseDirectory;
        Name = copy.Name;
        DimensionLeft = copy.DimensionLeft;
        DimensionRight = copy.DimensionRight;
        DimensionBottom = copy.DimensionBottom;
        DimensionTop = copy.DimensionTop;
        PixelSize = copy.PixelSize;
        DrawClearance = copy.DrawClearance;
        DrawCoordinateSystem = copy.DrawCoordinateSystem;
        DisplayExtraFile = copy._displayExtraFile;
    }

    public double DimensionLeft
    {
        get => _dimensionLeft;
        set
        {
            // Notifying the derived width, pixel width and dimensions object keeps bound views in
            // step; the right-edge setter does the same, and bottom and top do it for the height
            // side.
            _dimensionLeft = value;
            OnPropertyChanged(nameof(DimensionLeft));
            OnPropertyChanged(nameof(DimensionWidth));
            OnPropertyChanged(nameof(ImageWidthPx));
            OnPropertyChanged(nameof(OrthoPhotoDimensions));
        }
    }

    public double DimensionRight
    {
        get => _dimensionRight;
        set
        {
            _dimensionRight = value;
            OnPropertyChanged(nameof(DimensionRight));
            OnPropertyChanged(nameof(DimensionWidth));
            OnPropertyChanged(nameof(ImageWidthPx));
            OnPropertyChanged(nameof(OrthoPhotoDimensions));
        }
    }

    public double DimensionBottom
    {
        get => _dimensionBottom;
        set
        {
            _dimensionBottom = value;
            OnPropertyChanged(nameof(DimensionBottom));
            OnPropertyChanged(nameof(DimensionHeight));
            OnPropertyChanged(nameof(ImageHeightPx));
            OnPropertyChanged(nameof(OrthoPhotoDimensions));
        }
    }

    public double DimensionTop
    {
        get => _dimensionTop;
        set
        {
            _dimensionTop = value;
            OnPropertyChanged(nameof(DimensionTop));
            OnPropertyChanged(nameof(DimensionHeight));
            OnPropertyChanged(nameof(ImageHeightPx));
            OnPropertyChanged(nameof(OrthoPhotoDimensions));
        }
    }

    /// <summary>
    /// Derived only; with the defaults -3 and 3 this is 6.
    /// </summary>
    public double DimensionWidth
    {
        get => DimensionRight - DimensionLeft;
    }

    public double DimensionHeight
    {
        get => DimensionTop - DimensionBottom;
    }

    public double PixelSize
    {
        get => _pixelSize;
        set
        {
            _pixelSize = value;
            // Both pixel counts depend on the pixel size, so both are announced.
            OnPropertyChanged(nameof(PixelSize));
            OnPropertyChanged(nameof(ImageWidthPx));
            OnPropertyChanged(nameof(ImageHeightPx));
            OnPropertyChanged(nameof(OrthoPhotoDimensions));
        }
    }

    public int ImageWidthPx
    {
        get
        {
            // Rounds to the nearest whole pixel: width 6 at pixel size 0.005 gives 1200. A zero or
            // negative pixel size returns 0 instead of dividing, and the validator rejects 0.
            double width = DimensionRight - DimensionLeft;
            double res = PixelSize;
            if (res <= 0)
            {
                return 0;
            }
            else
            {
                return (int)Math.Round(width / res);
            }
        }
        set
        {
            double width = DimensionRight - DimensionLeft;
            // Setting a pixel count changes the pixel size, not the extent: 1200 px over width 6
            // stores 0.005. The pixel height changes with it, since both share the pixel size.
            // Zero or negative input stores a pixel size of 0.
            this.PixelSize = value > 0 ? width / value : 0;
        }
    }

    public int ImageHeightPx
    {
        get
        {
            double height = DimensionTop - DimensionBottom;
            double res = this.PixelSize;
            if (res <= 0)
            {
                return 0;
            }
            else
            {
                return (int)Math.Round(height / res);
            }
        }
        set
        {
            double height = DimensionTop - DimensionBottom;
            // Works like the width setter but is driven by the height; it also changes the pixel
            // width.
            this.PixelSize = value > 0 ? height / value : 0;
        }
    }

    public OrthoPhotoDimensions OrthoPhotoDimensions
    {
        get
        {
            // While any rule fails, this returns default rather than building dimensions from
            // invalid values.
            if (HasErrors)
            {
                return default;
            }
            return new OrthoPhotoDimensions(this.DimensionLeft, this.DimensionRight, this.DimensionBottom, this.DimensionTop, this.PixelSize);
        }
    }

    public bool DrawClearance
    {
        get => _drawClearance;
        set
        {
            // Notifies only on a real change; DrawExtraFile, DisplayExtraFile and the message all
            // depend on this flag.
            if (_drawClearance != value)
            {
                _drawClearance = value;
                OnPropertyChanged(nameof(DrawClearance));
                OnPropertyChanged(nameof(DrawExtraFile));
                OnPropertyChanged(nameof(DisplayExtraFile));
                OnPropertyChanged(nameof(CreateAdditionalFileMessage));
            }
        }
    }

    public bool DrawCoordinateSystem
    {
        get => _drawCoordinateSystem;
        set
        {
            if (_drawCoordinateSystem != value)
            {
                _drawCoordinateSystem = value;
                OnPropertyChanged(nameof(DrawCoordinateSystem));
                OnPropertyChanged(nameof(DrawExtraFile));
                OnPropertyChanged(nameof(DisplayExtraFile));
                OnPropertyChanged(nameof(CreateAdditionalFileMessage));
            }
        }
    }

    public bool DrawExtraFile
    {
        get => DrawClearance || DrawCoordinateSystem;
    }

    public bool DisplayExtraFile
    {
        // Reads false whenever no overlay is drawn, even if the stored choice is true; for
        // example, stored true with both overlays off gives false.
        get => _displayExtraFile && DrawExtraFile;
        set
        {
            // Compares with the stored field, not the combined getter, so the choice can change
            // even while no overlay is drawn.
            if (_displayExtraFile != value)
            {
                _displayExtraFile = value;
                OnPropertyChanged(nameof(DisplayExtraFile));
            }
        }
    }

    public string CreateAdditionalFileMessage
    {
        // Yes when at least one overlay is drawn, the same condition as DrawExtraFile.
        get => !DrawClearance && !DrawCoordinateSystem ? Localizer.Get("Common/No") : Localizer.Get("Common/Yes");
    }

    public double OffsetX
    {
        get => _offsetX;
        set
        {
            _offsetX = value;
            OnPropertyChanged(nameof(OffsetX));
        }
    }

    public double OffsetY
    {
        get => _offsetY;
        set
        {
            _offsetY = value;
            OnPropertyChanged(nameof(OffsetY));
        }
    }

    /// <summary>
    /// Pdf clearance profile as reference for the coordinate system.
    /// </summary>
    public IClearanceProfile? ClearanceProfile
    {
        get => _clearanceProfile;
        set
        {
            _clearanceProfile = value;
            OnPropertyChanged(nameof(ClearanceProfile));
        }
    }

    /// <summary>
    /// Dynamic clearance profile as reference for the coordinate system.
    /// </summary>
    public IDynamicClearanceProfile? DynamicClearanceProfile
    {
        get => _dynamicClearanceProfile;
        set
        {
            _dynamicClearanceProfile = value;
            OnPropertyChanged(nameof(DynamicClearanceProfile));
        }
    }

    public string? Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>
    /// When used for import, this is deactivated.
    /// </summary>
    public string? BaseDirectory
    {
        get => _baseDirectory;
        set
        {
            _baseDirectory = value;
            OnPropertyChanged(nameof(BaseDirectory));
        }
    }

    /// <summary>
    /// Generates a suggested name for a new ortho photo from track data and saves it in the Name.
    /// If track data is null, the Name is not modified.
    /// </summary>
    /// <param name="ti">track info of current cursor position. If null, no change.</param>
    public void UpdateSuggestedFilename(IAnalysis3D? analysis3D, ITrackInfo? ti)
    {
        // The name part comes from the analysis's primary track and the station from ti; both must
        // be present, otherwise Name stays as it was.
        string? primaryTrackName = analysis3D?.PrimaryTrack?.Name;
        if (ti == null || primaryTrackName == null)
        {
            return;
        }
        var ds = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Station);
        IFormatProvider formatProvider = CultureInfo.CurrentUICulture.NumberFormat;

        // The result is the track name, an underscore and the global station formatted with the
        // station display style and the current UI culture; the capacity is only a size hint.
        StringBuilder sb = new StringBuilder(primaryTrackName.Length + 15);
        sb.Append(primaryTrackName);
        sb.Append('_');
        sb.Append(ti.GlobalStation.Format(GlobalStationFormat.MetersFormatted, ds, formatProvider, false));

        this.Name = sb.ToString();
    }

    protected override IValidator<OrthoPhotoSettingsViewModel> Validator()
    {
        var v = new InlineValidator<OrthoPhotoSettingsViewModel>();
        // Directory and name rules read the fields directly; the directory must be non-empty and
        // exist at the time of validation.
        v.RuleFor(vm => vm._baseDirectory).NotEmpty().Must(Directory.Exists);
        v.RuleFor(vm => vm._name).NotEmpty();
        // Left must lie in [-10, 0) and right in (0, 10], so zero lies strictly between them;
        // bottom may be exactly 0, but top must be above it.
        v.RuleFor(vm => vm.DimensionLeft).GreaterThanOrEqualTo(-10).LessThan(0);
        v.RuleFor(vm => vm.DimensionRight).GreaterThan(0).LessThanOrEqualTo(10);
        v.RuleFor(vm => vm.DimensionBottom).GreaterThanOrEqualTo(-10).LessThanOrEqualTo(0);
        v.RuleFor(vm => vm.DimensionTop).GreaterThan(0).LessThanOrEqualTo(10);
        // Pixel counts limit the pixel size indirectly: with width 6, 100 to 4000 pixels allow
        // pixel sizes from 0.06 down to 0.0015.
        v.RuleFor(vm => vm.ImageWidthPx).GreaterThanOrEqualTo(100).LessThanOrEqualTo(4000);
        v.RuleFor(vm => vm.ImageHeightPx).GreaterThanOrEqualTo(100).LessThanOrEqualTo(4000);
        return v;
    }

    #region Load and save settings

    /// <summary>
    /// Parses the semicolon list written by SaveSettings in stages: edges, then pixel size, then
    /// the two overlay flags. Each stage is applied only if it parses, and parsing stops at the
    /// first missing or bad field, so a short or damaged string keeps the defaults for everything
    /// after it. Any exception is swallowed.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            string[]? sa = AppSettings.Default.OrthoPhotoSettings?.Split(';');
            if (sa == null)
            {
                return;
            }
            var formatProvider = NumberFormatInfo.InvariantInfo;
            double dimensionLeft, dimensionRight, dimensionBottom, dimensionTop;
            // All four edges must parse before any is applied, so a partly valid set never mixes
            // with the defaults.
            if (sa.Length < 4
                || !double.TryParse(sa[0], NumberStyles.Float, formatProvider, out dimensionLeft)
                || !double.TryParse(sa[1], NumberStyles.Float, formatProvider, out dimensionRight)
                || !double.TryParse(sa[2], NumberStyles.Float, formatProvider, out dimensionBottom)
                || !double.TryParse(sa[3], NumberStyles.Float, formatProvider, out dimensionTop))
            {
                return;
            }
            this.DimensionLeft = dimensionLeft;
            this.DimensionRight = dimensionRight;
            this.DimensionBottom = dimensionBottom;
            this.DimensionTop = dimensionTop;

            if (sa.Length < 5 || !double.TryParse(sa[4], NumberStyles.Float, formatProvider, out double pixelSize))
            {
                return;
            }
            this.PixelSize = pixelSize;

            // The two flags are applied together or not at all; bool.TryParse accepts the
            // True/False text that SaveSettings writes.
            if (sa.Length < 7 || !bool.TryParse(sa[5], out bool drawClearance) || !bool.TryParse(sa[6], out bool drawCoordinateSystem))
            {
                return;
            }
            this.DrawClearance = drawClearance;
            this.DrawCoordinateSystem = drawCoordinateSystem;
        }
        catch (Exception)
        {
            // ignore
        }
    }

    internal void SaveSettings()
    {
        // An invalid state is never persisted; the previously saved string stays as it was.
        if (HasErrors)
        {
            return;
        }
        var formatProvider = NumberFormatInfo.InvariantInfo;
        // Field order must match LoadSettings: left, right, bottom, top, pixel size, clearance
        // flag and coordinate-system flag, all in invariant format. Name, directory, offsets and
        // the extra-file display choice are not written here.
        AppSettings.Default.OrthoPhotoSettings = string.Join(';',
            DimensionLeft.ToString(formatProvider),
            DimensionRight.ToString(formatProvider),
            DimensionBottom.ToString(formatProvider),
            DimensionTop.ToString(formatProvider),
            PixelSize.ToString(formatProvider),
            this.DrawClearance.ToString(formatProvider),
            this.DrawCoordinateSystem.ToString(formatProvider));
    }

    #endregion Load and save settings
}
