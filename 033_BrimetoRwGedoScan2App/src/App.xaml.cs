/*
 * Starts and shuts down the desktop application around a .NET Generic Host. The constructor sets
 * up logging, crash handlers, the splash screen, settings and the host, in that order. OnStartup
 * then checks licensing, loads plugins and any command-line file, starts the host and swaps the
 * splash screen for the main window. On exit, MainWindowClosingAsync saves the window layout and
 * stops the host. OnExit then saves settings and disposes the plugins, licenses, host and SDE
 * context. The static loggers are set only once the host exists, and every handler and plugin
 * callback here uses them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.App.Jumplist;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Windows;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Sde;
using Brimeto.Sde.Exceptions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

// ReSharper disable LocalizableElement

namespace Brimeto.Rw.GedoScan2.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// .NET Generic Host Environment
        /// </summary>
        private const string Environment = "Release";

        /// <summary>
        /// Key under which a command-line file that exists is stored in Application.Properties
        /// before the main window is created.
        /// </summary>
        public const string StartupFilenameKey = "StartupFilename";
        private static Microsoft.Extensions.Logging.ILogger _logger;
        private static Microsoft.Extensions.Logging.ILogger _pluginLogger;

        private readonly IHost _host;
        private ICommand MoveMapTilesCommand { get; } = new MoveMapTilesCommand();

        public App()
        {
            // Logging must be configured first, so the purge can find the log4net FileAppender and
            // later steps can log.
            Logging.Initialize();
            Logging.PurgeOldLogs();
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            if (IntPtr.Size != 8)
            {
                throw new InvalidProgramException("SDE is only available in 64 bit, app is running 32 bit");
            }

            // The splash screen is shown before settings load and the host is built, so it stays
            // visible during that work.
            MainWindow = new SplashScreenWindow();
            MainWindow.Show();
            LoadSettings();

            _host = new HostBuilder()
                .UseEnvironment(Environment)
                .ConfigureLogging(Logging.ConfigureGenericHostLogging)
                .ConfigureServices(ServiceConfiguration.ConfigureServices).Build();
            // Must run before ServiceLocator.Services is read on the next line.
            ServiceLocator.Enable(_host);

            var loggerFactory = ServiceLocator.Services.GetRequiredService<ILoggerFactory>();
            _logger = loggerFactory.CreateLogger(nameof(App));
            _pluginLogger = loggerFactory.CreateLogger("Plugins");

            SdeContext.Initialize(loggerFactory);

            // WPF formats bindings as en-US unless told otherwise; this override makes all
            // elements use the current culture for numbers and dates.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // If this throws, the user sees a permission dialog and the application shuts down
                // with exit code -2 before any plugin or window is loaded.
                AppArmor.Initialize(_logger);
            }
            catch (Exception ex)
            {
                new PermissionErrorDialog().ShowDialog();
                _logger.LogCritical(ex, "Installation corrupted, try to re-install");
                Shutdown(-2);
                return;
            }

            // The flag is cleared after one conversion, so the DXF unit update runs once; the
            // change is written to disk only by SaveSettings in OnExit.
            if (AppSettings.Default.RunOnceDxfUnitsUpdate)
            {
                ProfileService.RunOnceDxfUnitsToMeters();
                AppSettings.Default.RunOnceDxfUnitsUpdate = false;
            }
            MoveMapTilesCommand.Execute(null);
            // Set before PluginBroker.Initialize so that messages logged while plugins load
            // already reach the "Plugins" logger.
            Plugins.Logger.LogAction = PluginLoggerAction;
            PluginBroker.Initialize();

            // Having no scan reader plugins is only logged; startup continues.
            if (!PluginBroker.Instance.ScanReaderPlugins.Any())
            {
                _pluginLogger.LogError("Failed to load plugins");
            }

            ProcessCliArguments(e?.Args);

            // Animations default to 30 frames per second unless a timeline sets its own rate.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
            // With Int32.MaxValue milliseconds, tooltips stay open for as long as the pointer
            // rests on them.
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));

            _host.Start();
            // The splash screen is kept in a local and closed only after the main window is shown.
            // With WPF's default last-window shutdown mode, closing it first would leave no open
            // window and end the application.
            var tmpSplash = MainWindow;

            MainWindow = new MainWindow();
            MainWindow.Show();

            AsyncWindowClosingEvent.ShowExitQuestion = true;
            AsyncWindowClosingEvent.RegisterAsyncClosingMethod(MainWindow, MainWindowClosingAsync);

            tmpSplash?.Close();
            base.OnStartup(e);
        }

        /// <summary>
        /// Runs while the main window closes, before OnExit. A failure in any step is logged and
        /// not rethrown, so the window still closes.
        /// </summary>
        private async Task MainWindowClosingAsync(object sender)
        {
            try
            {
                _logger.LogInformation("MainWindow is closing!");

                var mainWindow = sender as MainWindow ?? throw new InvalidOperationException();

                ((MainViewModel)mainWindow.DataContext).CloseCurrentProject();

                _logger.LogDebug("Exit: Saving layout...");
                mainWindow.SaveAvalonLayout();

                // Size is stored only for a normal window. A minimized window leaves all three
                // stored values unchanged, so the last restorable state is kept.
                if (mainWindow.WindowState == WindowState.Maximized)
                {
                    AppSettings.Default.MainWindowState = WindowState.Maximized;
                }
                else if (mainWindow.WindowState == WindowState.Normal)
                {
                    AppSettings.Default.MainWindowState = WindowState.Normal;
                    AppSettings.Default.MainWindowWidth = mainWindow.ActualWidth;
                    AppSettings.Default.MainWindowHeight = mainWindow.ActualHeight;
                }

                _logger.LogInformation("Host stopping (timeout {timeout}ms)...", 5000);
                // Waits at most 5000 ms for hosted services to stop.
                await _host.StopAsync(TimeSpan.FromMilliseconds(5000));
                _logger.LogInformation("Host stopped");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "failed");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Saved first, so settings persist even if disposing plugins or the host fails below.
            SaveSettings();

            // The logger provider is fetched before the host is disposed and disposed last, so the
            // final exit message can still be written.
            var disposable = _host.Services.GetRequiredService<ILoggerProvider>();

            try
            {
                MainViewModel.Instance?.Dispose();

                foreach (var p in PluginBroker.Instance.ScanReaderPlugins)
                {
                    // Only plugins whose lazy value was created are disposed; a plugin that was
                    // never used is not created just to dispose it.
                    if (p.IsValueCreated)
                    {
                        var plugin = p.Value;
                        _logger.LogInformation("Exit: Disposing {type} plugin", plugin.Type);
                        plugin.Dispose();
                    }
                }

                _logger.LogInformation("Exit: Release licenses");
                AppArmor.Release();

                _host.Dispose();

                SdeContext.CleanupOnApplicationExit();
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "shutdown failed");
            }

            _logger.LogInformation("Exit({exitCode})\n\n", e.ApplicationExitCode);
            disposable?.Dispose();
        }

        /// <summary>
        /// Routes plugin log levels to the "Plugins" logger: VERBOSE becomes Debug, and any level
        /// not listed becomes Critical.
        /// </summary>
        private static void PluginLoggerAction(Plugins.LogLevel level, string message)
        {
            switch (level)
            {
                case Plugins.LogLevel.VERBOSE:
                    _pluginLogger.LogDebug(message);
                    break;
                case Plugins.LogLevel.INFORMATION:
                    _pluginLogger.LogInformation(message);
                    break;
                case Plugins.LogLevel.WARNING:
                    _pluginLogger.LogWarning(message);
                    break;
                case Plugins.LogLevel.ERROR:
                    _pluginLogger.LogError(message);
                    break;
                default:
                    _pluginLogger.LogCritical(message);
                    break;
            }
        }

        private static void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject;

            // ExceptionObject is typed as object and need not be an Exception, so the other case
            // logs its type and value instead.
            if (exception is Exception exc)
            {
                _logger?.LogCritical(exc, "Unhandled AppDomain Exception");
            }
            else
            {
                _logger?.LogCritical("Unhandled AppDomain Exception of type {type}: {obj}", exception.GetType(), exception);
            }
        }

        private static void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            // Marking the exception handled keeps the application running instead of letting WPF
            // end it.
            _logger.LogCritical(ex, "Unhandled Exception HResult=0x{HResult:X8}", ex.HResult);

            // we handled it, dammit - but hey, we are really screwed. Thank you very much!
            e.Handled = true;

            // Transform System.UnauthorizedAccessException which ExceptionDialog failed to catch into something more understandable for the user
            if (ex is UnauthorizedAccessException || ex is System.IO.IOException)
            {
                // File-access and I/O errors get a simple message box with the exception's message
                // and type name, and no report dialog.
                Dialogs.Show(ex.Message, ex.GetType().Name, icon: MessageBoxImage.Error);
                return;
            }

            // Add all log files (that aren't reserved by other processes)
            var extraFiles = Appdata.EnumerateLogFiles(onlyReadable: true, excludeCurrent: false);
            // Every other exception opens the report dialog with all readable log files attached,
            // including the current one.
            ExceptionDialog.ShowDialog(ex, "support@vendor.example", extraFiles);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger.LogCritical(e.Exception, "Unhandled TaskScheduler Exception");
        }

        private void JumpList_OnJumpItemsRejected(object sender, JumpItemsRejectedEventArgs e)
        {
            JumpListManager.OnJumpItemsRejected(sender, e);
        }

        private void JumpList_OnJumpItemsRemovedByUser(object sender, JumpItemsRemovedEventArgs e)
        {
            JumpListManager.OnJumpItemsRemovedByUser(sender, e);
        }

        /// <summary>
        /// Loads all the settings for the application
        /// </summary>
        private static void LoadSettings()
        {
            AppSettings.Load(System.IO.Path.Combine(Appdata.UserDirectory, "GedoScanOffice2.ini"));
            WpfCoreSettings.Load(System.IO.Path.Combine(Appdata.UserDirectory, "Core.ini"));
            BaseSettings<ColorSettings>.Instance.Load(System.IO.Path.Combine(Appdata.UserDirectory, "Colors.ini"));
            BaseSettings<ToolBarSettings>.Instance.Load(System.IO.Path.Combine(Appdata.UserDirectory, "Toolbar.ini"));

            PointCloud3DView.OfficialSlowRenderingMode = AppSettings.Default.RenderingLegacyMode;
       }

        /// <summary>
        /// Saves all the settings for the application
        /// </summary>
        private static void SaveSettings()
        {
            AppSettings.Default.Save();
            WpfCoreSettings.Default.Save();
            BaseSettings<ColorSettings>.Instance.Save();
            BaseSettings<ToolBarSettings>.Instance.Save();
        }

        /// <summary>
        /// Tests whether a 1×1 offscreen OpenGL 4.0 context can be created and shows an error
        /// dialog if SDE start-up failed or no 4.0 context is available. If 4.0 creation throws, a
        /// 1.1 context is tried only so the vendor, renderer and version can still be read.
        /// contextCreated stays false in that case, and failReason holds the 4.0 error message.
        /// </summary>
        internal static void CheckForOpenGl(SdeInitializationException sdeInitException = null)
        {
            _logger.LogInformation("Creating {version} Context...", SharpGL.Version.OpenGLVersion.OpenGL4_0);
            var gl = new SharpGL.OpenGL();
            var contextCreated = false;
            string failReason = null;

            // Test opengl 4.0 without backwards compatiblity
            try
            {
                contextCreated = gl.Create(SharpGL.Version.OpenGLVersion.OpenGL4_0, SharpGL.RenderContextType.FBO,
                   1, 1, 32, null);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "OpenGL Context Creation Failed");
                failReason = exception.Message;

                try
                {
                    // fallback test, just create OpenGL 1.1 context
                    gl.Create(SharpGL.Version.OpenGLVersion.OpenGL1_1, SharpGL.RenderContextType.FBO,
                       1, 1, 32, null);
                }
                catch
                {
                    _logger.LogError("Even failed to create OpenGL 1.1 context");
                }
            }

            // Empty or whitespace driver strings are shown as "?".
            var vendor = string.IsNullOrWhiteSpace(gl.Vendor) ? "?" : gl.Vendor;
            var renderer = string.IsNullOrWhiteSpace(gl.Renderer) ? "?" : gl.Renderer;
            var version = string.IsNullOrWhiteSpace(gl.Version) ? "?" : gl.Version;
            if (contextCreated)
            {
                gl.RenderContextProvider?.Destroy();
            }

            // An SDE start-up error takes precedence: the dialog then shows both the OpenGL
            // failure reason, which may be null, and the SDE message, even if the 4.0 context was
            // created.
            if (sdeInitException != null)
            {
                ComponentErrorDialog.ShowDialog(vendor, renderer, version, failReason,
                   sdeInitException.Message);
            }
            else if (!contextCreated)
            {
                _logger.LogCritical("{requiredOpenGlVersion} is not supported on GPU Vendor='{vendor}' Renderer='{renderer}' Version='{version}'",
                   SharpGL.Version.OpenGLVersion.OpenGL4_0, vendor, renderer, version);

                ComponentErrorDialog.ShowDialog(vendor, renderer, version, failReason, null);
            }
            else
            {
                _logger.LogInformation("GPU Vendor='{vendor}' Renderer='{renderer}' Version='{version}'",
                   vendor, renderer, version);
            }
        }

        /// <summary>
        /// Handle startup arguments (passed to from command line or other process)
        /// </summary>
        private void ProcessCliArguments(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            foreach (var arg in args)
            {
                _logger.LogInformation("Startup CLI Argument: '{arg}'", arg);
            }

            // Every argument is logged, but only the first is used as the file to open.
            SetStartupFilename(args[0]);
        }

        private void SetStartupFilename(string fileName)
        {
            // A missing file is only logged, so Properties gets no startup filename and startup
            // continues.
            if (System.IO.File.Exists(fileName))
            {
                _logger.LogDebug("Startup file exists, adding to Properties dictionary: '{file}'", fileName);
                Properties[StartupFilenameKey] = fileName;
                return;
            }

            _logger.LogError("Startup file '{file}' does not exist!", fileName);
        }

    }
}
