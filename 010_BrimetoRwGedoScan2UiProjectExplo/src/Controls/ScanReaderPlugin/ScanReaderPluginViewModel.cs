/*
 * Wraps one scan-reader plugin per scanner type for display and installation. GetSingleton hands
 * out a shared instance per type, created through the plugin broker on the first request. The
 * install status is read from the reader and cached once it is true. InstallCommand runs the
 * reader's installer synchronously and then re-reads the status, so the icon, the button and the
 * display name follow the result.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.ScanReaderPlugin
{
    public class ScanReaderPluginViewModel : ViewModelBase
    {
        private bool _isInstalling;
        private bool? _isProperlyInstalled;

        /// <summary>
        /// When the broker has no reader for a type, the null from the factory is stored too, so
        /// later calls return null without asking the broker again. Under concurrent first calls
        /// the factory may run more than once, but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<ScannerType, ScanReaderPluginViewModel> ScanReaderPlugins = new ConcurrentDictionary<ScannerType, ScanReaderPluginViewModel>();
        private static readonly Func<ScannerType, ScanReaderPluginViewModel> PluginFactory = type =>
        {
            var plugin = PluginBroker.Instance.GetScanReaderFor(type);
            return plugin == null ? null : new ScanReaderPluginViewModel(type, plugin);
        };

        public static ScanReaderPluginViewModel GetSingleton(ScannerType type)
        {
            // ScannerType.Unknown is never looked up or stored.
            return type == ScannerType.Unknown ? null : ScanReaderPlugins.GetOrAdd(type, PluginFactory);
        }

        protected ScanReaderPluginViewModel(ScannerType type, IScanReader plugin)
        {
            Type = type;
            Reader = plugin ?? throw new ArgumentNullException("plugin", "plugin");
        }

        public ScannerType Type { get; }

        public IScanReader Reader { get; }

        /// <summary>
        /// For example, a reader reporting version 2.1 shows as the type name followed by (2.1); a
        /// missing install shows (!) instead.
        /// </summary>
        public string DisplayName => IsProperlyInstalled == false ? $"{Type} (!)" : $"{Type} ({Reader.InstalledVersion})";

        public bool IsProperlyInstalled
        {
            get
            {
                // Only a true result is kept: while the reader reports not installed, every read
                // asks it again, and once true it is never queried again.
                if (_isProperlyInstalled != true)
                {
                    _isProperlyInstalled = Reader.IsProperlyInstalled;
                }
                return _isProperlyInstalled.Value;
            }
            private set
            {
                if(value != _isProperlyInstalled)
                {
                    _isProperlyInstalled = value;
                    OnPropertyChanged("IsProperlyInstalled");
                }
            }
        }

        public bool IsInstalling
        {
            get => _isInstalling;
            set
            {
                if (_isInstalling != value)
                {
                    _isInstalling = value;
                    OnPropertyChanged("IsInstalling");
                }
            }
        }

        public CommandBase InstallCommand
        {
            get
            {
                // Each read builds a new DelegateCommand bound to this instance's methods.
                return new DelegateCommand(InstallExecute, InstallCanExecute, "InstallCommand");
            }
        }

        private bool InstallCanExecute(object parameter)
        {
            return IsInstalling == false && IsProperlyInstalled == false;
        }

        private void InstallExecute(object parameter)
        {
            IsInstalling = true;
            InstallCommand.RaiseCanExecuteChanged();
            try
            {
                Reader.Install();
            }
            finally
            {
                // The finally block ends the installing state and re-reads the status even when
                // Install throws. DisplayName is computed, so its change is raised by hand.
                IsInstalling = false;
                InstallCommand.RaiseCanExecuteChanged();
                IsProperlyInstalled = Reader.IsProperlyInstalled;
                OnPropertyChanged("DisplayName");
            }
        }
    }
}
