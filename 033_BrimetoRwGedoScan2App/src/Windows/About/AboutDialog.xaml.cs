using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using SharpGL;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Permission;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.App.Windows.About
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            var vm = new AboutDialogViewModel();
            DataContext = vm;
            // Hooking Closing lets the view model store module changes before the window goes
            // away.
            Closing += vm.OnClosing;
            Title = Localizer.Get("Menu/About", Appdata.ApplicationDisplayName);
        }

        private void OnHyperLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenNativeProcess(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void OnGeneralProductTermsClick(object sender, RequestNavigateEventArgs e)
        {
			OpenNativeProcess("GeneralProductTerms.rtf");
			e.Handled = true;
        }

        private void OnThirdPartyLibrariesClick(object sender, RequestNavigateEventArgs e)
        {
			OpenNativeProcess("ThirdPartyLibraries.txt");
			e.Handled = true;
        }

        /// <summary>
        /// UseShellExecute makes a file name or web URI open with its associated program; on .NET
        /// it defaults to false, and starting an .rtf or .txt file directly would then fail.
        /// </summary>
        private static void OpenNativeProcess(string fileOrUri)
        {
            var startInfo = new ProcessStartInfo(fileOrUri)
            {
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }
    }

    public sealed class AboutDialogViewModel : ViewModelBase
    {
        private bool _isNetworkLicensing;

        private bool _showGraphicCard;
        private GraphicCardInfo _graphicCardInformation;

        public AboutDialogViewModel()
        {
            Version = Utilities.GetPublishedVersion()?.ToString();
            BuildDate = AssemblyLicense.BuildDateUtc;
            // Invariant formatting keeps the year free of culture-specific formatting; the upper
            // year follows the build date, not the current clock.
            CopyRightNotice = string.Format(NumberFormatInfo.InvariantInfo, "Copyright © 2016-{0} Example Corporation", BuildDate.Year);

            var infos = AppArmor.ModuleInfos ?? Array.Empty<ModuleInfo>();
            // FirstOrDefault matches license info by module ID; a module without a match gets null
            // Info and is hidden unless network licensing is on.
            Modules =  AppArmor.AvailableModules.Select(s => new ModuleInfoViewModel(s, infos.FirstOrDefault(f => f.Id == s.ModuleId))).ToArray();
            // Must run after Modules is assigned, because the setter loops over Modules. Any
            // module that starts disabled turns on network licensing mode.
            IsNetworkLicensing = Modules.Any(a => !a.IsEnabled);
            GetGraphicCardInformation();
        }

        public string Version { get; }

        public DateTimeOffset BuildDate { get; }

        public string CopyRightNotice { get; }

        public ModuleInfoViewModel[] Modules { get; }

        public bool IsNetworkLicensing
        {
            get => _isNetworkLicensing;
            set
            {
                _isNetworkLicensing = value;
                OnPropertyChanged(nameof(IsNetworkLicensing));
                foreach (var module in Modules)
                {
                    module.IsNetworkLicensing = value;
                    // Leaving network licensing mode re-enables every module, so no module can
                    // stay switched off outside that mode.
                    if (!value)
                    {
                        module.IsEnabled = true;
                    }
                }
            }
        }
        
        public bool ShowGraphicCard
        {
	        get => _showGraphicCard;
	        set
	        {
		        _showGraphicCard = value;
		        OnPropertyChanged(nameof(ShowGraphicCard));
	        }
        }

        public GraphicCardInfo GraphicCardInformation
        {
	        get => _graphicCardInformation;
	        set
	        {
		        _graphicCardInformation = value;
		        OnPropertyChanged(nameof(GraphicCardInformation));
	        }
        }
        
        public void OnClosing(object sender, CancelEventArgs e)
        {
	        var dialog = (Window)sender;
	        // Nothing is stored and no message is shown when no module reports a change.
	        if (Modules.All(a => !a.HasChanged))
	        {
		        return;
	        }

	        AppArmor.StoreEnabledModulesForNextApplicationStart(Modules.Where(w => w.IsEnabled).Select(s => s.Id).ToArray());
            Dialogs.Show(Localizer.Get("AboutDialog/RestartRequiredMessage"), dialog.Title, icon: MessageBoxImage.Information, owner: dialog);
        }

        
        public struct GraphicCardInfo
        {
	        public GraphicCardInfo(string vendor, string renderer, string version)
	        {
		        Vendor = vendor;
		        Renderer = renderer;
		        Version = version;
	        }
	        public string Vendor { get; set; }
	        public string Renderer { get; set; }
	        public string Version { get; set; }
        }

        private void GetGraphicCardInformation()
        {
	        var canCreate = false;
	        var gl = new OpenGL();
	        try
	        {
		        // A 1×1 offscreen FBO context with 32-bit depth is created only to query the
		        // driver strings; a failure or an exception leaves ShowGraphicCard false and
		        // GraphicCardInformation at its default.
		        canCreate = gl.Create(SharpGL.Version.OpenGLVersion.OpenGL1_1, RenderContextType.FBO, 1, 1, 32, null);
	        }
	        catch (Exception)
	        {
		        // ignore
		        // will not be shown
	        }
	        if (canCreate)
	        {
		        ShowGraphicCard = true;
		        
		        // Blank driver strings are shown as ? so each field always has text.
		        string vendor = !string.IsNullOrWhiteSpace(gl.Vendor) ? gl.Vendor : "?";
		        string renderer = !string.IsNullOrWhiteSpace(gl.Renderer) ? gl.Renderer : "?";
		        string version = !string.IsNullOrWhiteSpace(gl.Version) ? gl.Version : "?";

		        GraphicCardInformation = new GraphicCardInfo(vendor, renderer, version);
		        gl.RenderContextProvider?.Destroy();
	        }
        }
    }

    public sealed class ModuleInfoViewModel : ViewModelBase
    {
        private readonly AppArmorModule _module;
        private bool _isEnabled;
        private bool _isNetworkLicensing;

        public ModuleInfoViewModel(AppArmorModule module, ModuleInfo info)
        {
            _module = module;
            Info = info;
            _isEnabled = module.IsEnabled;
        }

        public ModuleInfo Info { get; }

        public uint Id => _module.ModuleId;

        /// <summary>
        /// True when the user switched the module away from the state it started with.
        /// </summary>
        public bool HasChanged => _isEnabled != _module.IsEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsNetworkLicensing
        {
            get => _isNetworkLicensing;
            set
            {
                _isNetworkLicensing = value;
                OnPropertyChanged(nameof(IsNetworkLicensing));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// True when network licensing is on or the module has license info; because this value is
        /// computed, the IsNetworkLicensing setter raises its change too.
        /// </summary>
        public bool IsVisible => IsNetworkLicensing || Info != null;
    }
}
