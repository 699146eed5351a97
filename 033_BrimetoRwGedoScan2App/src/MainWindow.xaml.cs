/*
 * Code-behind of the main window: the constructor connects the AvalonDock docking manager to a
 * layout update strategy and a container style selector and sets a new MainViewModel as
 * DataContext. On Loaded it restores the maximized state or the size from settings, loads the
 * saved dock layout, and only then calls the view model's OnLoaded, so a startup project or the
 * start page lands in the restored layout. SaveAvalonLayout writes the layout back.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows;

namespace Brimeto.Rw.GedoScan2.App;

public partial class MainWindow
{
    private readonly AvalonLayoutUpdateStrategy _avalonLayoutUpdateStrategy = new();
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("MainWindow");

    public MainWindow()
    {
        Logger.Debug("InitializeComponent");
        InitializeComponent();

        DockingManager.LayoutUpdateStrategy = _avalonLayoutUpdateStrategy;
        DockingManager.LayoutItemContainerStyleSelector = new AvalonItemContainerStyleSelector();
        DataContext = new MainViewModel();
        Loaded += OnLoaded;
        ContentRendered += OnContentRendered;
    }

    public MainViewModel MainViewModel => (MainViewModel)DataContext;

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        Logger.Debug("MainWindow.Loaded Event");

        if (AppSettings.Default.MainWindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Maximized;
        }
        else
        {
            Width = AppSettings.Default.MainWindowWidth;
            Height = AppSettings.Default.MainWindowHeight;
        }

        var viewModel = MainViewModel;

        new AvalonLayoutManager(viewModel).LoadLayout(DockingManager, _avalonLayoutUpdateStrategy);

        viewModel.OnLoaded(sender);
        Focus();
    }

    private void OnContentRendered(object? sender, EventArgs e)
    {
        LocalizationProvider.Instance.FixCultureAfterApplicationStartup();
        // Unsubscribes after the first call, so the culture fix runs only once.
        ContentRendered -= OnContentRendered;
    }

    internal void SaveAvalonLayout()
    {
        new AvalonLayoutManager(MainViewModel).SaveLayout(DockingManager);
    }

    private void MenuExit_OnClick(object sender, RoutedEventArgs e)
    {
        AsyncWindowClosingEvent.ShowExitQuestion = false;
        Close();
        // The flag is restored after Close so other ways of closing the window still ask the exit
        // question.
        AsyncWindowClosingEvent.ShowExitQuestion = true;
    }
}
