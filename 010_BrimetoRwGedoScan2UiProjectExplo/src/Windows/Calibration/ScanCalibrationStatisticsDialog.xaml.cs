/*
 * Shows scanner calibration statistics in a small window that closes as soon as it loses
 * activation and then hands focus back to its owner. Two tolerance hints are built from localized
 * text and a half-unit value in the user's distance unit. The closing flag, guarded by a lock,
 * ensures Close is called at most once. This matters because a deactivation can also occur while
 * the window is already closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

/// <summary>
///     Interaction logic for ScanCalibrationStatisticsDialog.xaml
/// </summary>
public partial class ScanCalibrationStatisticsDialog
{
    private bool _isClosing;
    public string? SpheresHeightVariation { get; private set; }
    public string? SphereDistanceVariation { get; private set; }
    
    private readonly object _lock = new();

    [Obsolete("Designer only")]
    public ScanCalibrationStatisticsDialog() => InitializeComponent();

    public ScanCalibrationStatisticsDialog(ScannerCalibrationStatistics stats)
    {
        _lock = new object();
        // The hints are computed before InitializeComponent; the properties raise no change
        // notification, so they must be in place before the content is built.
        SetVariationStrings();

        InitializeComponent();

        DataContext = stats;
        
        // If several windows report active, the last one enumerated wins; if none does, the main
        // window becomes the owner.
        foreach (var w in Application.Current.Windows.OfType<Window>())
        {
            if (w.IsActive)
            {
                Owner = w;
            }
        }

        Owner ??= Application.Current.MainWindow;
        
        Unloaded += OnUnloaded;
    }

    protected override void OnDeactivated(EventArgs e)
    {
        base.OnDeactivated(e);

        // Losing focus closes the dialog, so it behaves like a popup.
        EnsureCloseing();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Marking the flag here stops the deactivation that follows the start of closing from
        // calling Close a second time.
        lock(_lock)
            _isClosing = true;

        base.OnClosing(e);
    }

    private void EnsureCloseing()
    {
        lock(_lock)
        {
            if(_isClosing)
                return;

            _isClosing = true;

            Close();
        }
    }

    private void SetVariationStrings()
    {
        var unit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance).Unit;
        var symbol = unit.Symbol();
        var factor = unit.ConversionFactor();

        // The base value 0.5 is scaled by the unit's conversion factor; with a factor of 1 the
        // hint reads ±0.5 followed by the unit symbol, formatted to one decimal.
        var spheresHeightVariationMm = 0.5 * factor;
        var spheresDistanceHeightVariationMm = 0.5 * factor;

        SpheresHeightVariation =
            $"{Localizer.Get("ScanCalibrationStatisticsDialog/SpheresHeightVariationDescription")} ±{spheresHeightVariationMm:0.0}{symbol}).";
        SphereDistanceVariation =
            $"{Localizer.Get("ScanCalibrationStatisticsDialog/SpheresDistanceVariationDescription")} ±{spheresDistanceHeightVariationMm:0.0}{symbol}).";
    }

    [UsedImplicitly]
    public void OnUnloaded(object sender, RoutedEventArgs e) => Owner.Activate();
}
