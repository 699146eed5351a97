/*
 * Hosts the scan-reader plugin view and two one-way converters that turn a plugin view model into
 * its icon and into the visibility of its install button. Both converters read
 * IsProperlyInstalled, which may query the reader, and treat anything that is not a
 * ScanReaderPluginViewModel, including null, as having no plugin. Neither supports converting
 * back.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.ScanReaderPlugin
{
    /// <summary>
    /// Interaction logic for ScanReaderPluginView.xaml
    /// </summary>
    public partial class ScanReaderPluginView : UserControl
    {
        public ScanReaderPluginView()
        {
            InitializeComponent();
        }
    }

    [ValueConversion(typeof(ScanReaderPluginViewModel), typeof(ImageSource))]
    public class ScanReaderPluginIconConverter : IValueConverter
    {
        /// <summary>
        /// The three images are set where the converter is declared; an unset one makes Convert
        /// return null.
        /// </summary>
        public ImageSource NullImageSource { get; set; }

        public ImageSource NotInstalledImageSource { get; set; }

        public ImageSource InstalledImageSource { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-null values of other types also fall through to NullImageSource because of the
            // as cast.
            var vm = value as ScanReaderPluginViewModel;
            if (vm == null)
            {
                return NullImageSource;
            }
            if (vm.IsProperlyInstalled == false)
            {
                return NotInstalledImageSource;
            }
            return InstalledImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(ScanReaderPluginViewModel), typeof(Visibility))]
    public class ScanReaderPluginInstallButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var vm = value as ScanReaderPluginViewModel;
            if (vm == null)
            {
                return Visibility.Collapsed;
            }
            // Shown only for a plugin that is not properly installed, which matches the condition
            // under which its install command can run.
            return vm.IsProperlyInstalled ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
