/*
 * Supplies the DXF settings dialog with its choice lists and its dynamic clearance gauge
 * selection. The constructor fills template paths from the common and user export directories and
 * static gauges from ProfileService. It loads the NORRAVIA, SBB, CIS and NOUVLR dynamic gauges only
 * when the matching plugin is licensed. Setting SelectedDynamicProfile writes straight through to
 * the shared DxfSetting. The save, selection and remove commands are created lazily on first use
 * and hold this instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.Dxf;
using Brimeto.Rw.GedoScan2.DB.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    public class DxfSettingsViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("ClearanceProfileSelectionViewModel");

        /// <summary>
        /// These keep their defaults (null and 0) when the single-setting constructor is used, and
        /// are passed unchanged to SaveDxfSettingsCommand.
        /// </summary>
        private readonly IExport2DSetting _export2DSetting;
        private readonly long _exportEntryID;
        private readonly int _templateID;

        private string _selectedDynamicProfile;
        private ICommand _saveDxfSettingsCommand;
        private DynamicClearanceProfileSelectedCommand _dynamicClearanceProfileSelectedCommand;
        private CommandBase _removeDynamicProfileCommand;

        public List<string> TemplateFiles { get; } = new List<string>();
        public ObservableCollection<string> ClearanceFiles { get; } = new ObservableCollection<string>();
        public ObservableCollection<NorraviaDynamicClearanceParameters> NorraviaClearanceParameters { get; } = new ObservableCollection<NorraviaDynamicClearanceParameters>();
        public ObservableCollection<CustomFunctionMetadata> SbbCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();
        public ObservableCollection<CustomFunctionMetadata> CisCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();
        public ObservableCollection<CustomFunctionMetadata> NouvlrCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();
        /// <summary>
        /// Every set copies the value into DxfSetting.DynamicClearanceFile and stamps the current
        /// ClearanceType, so ClearanceType must already hold the wanted value. Setting null writes
        /// a null file name but leaves the type unchanged.
        /// </summary>
        public string SelectedDynamicProfile
        {
            get => _selectedDynamicProfile;
            set
            {
                _selectedDynamicProfile = value;
                OnPropertyChanged( nameof( SelectedDynamicProfile ) );

                DxfSetting.DynamicClearanceFile = value;
                DxfSetting.ClearanceType = (int)ClearanceType;
            }
        }
        public bool ShowMeasurementDate { get; set; }
        /// <summary>
        /// Defaults to true; only the export constructor clears it, and only when the entry ID is
        /// greater than zero.
        /// </summary>
        public bool ShowApplyAutomaticDimensioning { get; set; } = true;
        public ClearanceType ClearanceType { get; set; }
        public DxfSetting DxfSetting { get; }

        public DxfSettingsViewModel(DxfSetting dxfSetting, int templateID = 0)
        {
            DxfSetting = dxfSetting;
            _templateID = templateID;
            ShowMeasurementDate = false;

            LoadDxfTemplateFiles();
            LoadClearanceFiles();
            
            // ClearanceType is read before SelectedDynamicProfile is assigned because that setter
            // writes ClearanceType back into DxfSetting. An empty stored name becomes null, which
            // keeps the remove command disabled.
            ClearanceType = (ClearanceType)dxfSetting.ClearanceType;
            SelectedDynamicProfile = string.IsNullOrEmpty( dxfSetting.DynamicClearanceFile ) ? null : dxfSetting.DynamicClearanceFile;
        }

        /// <summary>
        /// The base constructor runs first with template ID 0, so the lists are loaded before the
        /// export fields are set. For example, exportEntryID 5 hides automatic dimensioning, while
        /// 0 keeps it shown.
        /// </summary>
        public DxfSettingsViewModel(IExport2DSetting export2DSetting, DxfSetting dxfSetting, long exportEntryID) : this( dxfSetting )
        {
            _exportEntryID = exportEntryID;
            _export2DSetting = export2DSetting;
            ShowMeasurementDate = true;
            if ( exportEntryID > 0 )
            {
                ShowApplyAutomaticDimensioning = false;
            }
        }

        private void LoadDxfTemplateFiles()
        {
            Logger.Info("Loading Template files...");

            // The leading empty entry gives a no-template choice at index 0. Common templates come
            // before user templates, each as a full path from Directory.GetFiles, which throws if
            // either directory is missing.
            TemplateFiles.Add(string.Empty);
            var commonTemplateFiles = Directory.GetFiles(ProfileService.CommonExportDirectory, "*.dxf");
            TemplateFiles.AddRange(commonTemplateFiles);
            var userTemplateFiles = Directory.GetFiles(ProfileService.UserExportDirectory, "*.dxf");
            TemplateFiles.AddRange(userTemplateFiles);
        }
        private void LoadClearanceFiles()
        {
            // Clearing first means a repeated call does not duplicate entries in the observable
            // lists.
            ClearProfiles();

            Logger.Info( "Loading Clearance Profiles..." );

            LoadBaseProfiles();
            // Each dynamic list stays empty without its license, so the matching menu shows no
            // items.
            if ( AppArmor.Check( AppArmor.License.Plugin_NORRAVIA_Measurement ) )
            {
                LoadNorraviaProfiles();
            }
            if ( AppArmor.Check( AppArmor.License.Plugin_SBB_Measurement ) )
            {
                LoadSbbProfiles();
            }
            if ( AppArmor.Check( AppArmor.License.Plugin_CIS_Measurement ) )
            {
                LoadCisProfiles();
            }
            if ( AppArmor.Check( AppArmor.License.Plugin_NOUVLR_Measurement ) )
            {
                LoadNouvlrProfiles();
            }
        }

        private void ClearProfiles()
        {
            ClearanceFiles.Clear();
            NorraviaClearanceParameters.Clear();
            CisCustomFunctionFiles.Clear();
            SbbCustomFunctionFiles.Clear();
            NouvlrCustomFunctionFiles.Clear();
        }
        private void LoadBaseProfiles()
        {
            // Index 0 is the empty entry that MenuItem_OnClick selects to clear the static gauge
            // when a dynamic one is chosen.
            ClearanceFiles.Add( string.Empty );

            foreach (var baseProfile in ProfileService.EnumerateProfiles())
            {
                ClearanceFiles.Add( baseProfile.Filename );
            }
        }
        private void LoadNorraviaProfiles()
        {
            foreach ( var norraviaClearanceParameter in ProfileService.EnumerateNorraviaWagonParameters() )
            {
                NorraviaClearanceParameters.Add( norraviaClearanceParameter );
            }
        }
        private void LoadSbbProfiles()
        {
            // The second CustomFunctionMetadata argument is false for SBB files but true for CIS
            // and NOUVLR files.
            foreach ( var sbbCustomFunctionFile in ProfileService.EnumerateCustomClearanceProfiles( ".sbb" ) )
            {
                SbbCustomFunctionFiles.Add( new CustomFunctionMetadata( sbbCustomFunctionFile, false ) );
            }
        }
        private void LoadCisProfiles()
        {
            foreach ( var cisCustomFunctionFile in ProfileService.EnumerateCustomClearanceProfiles( ".cis" ) )
            {
                CisCustomFunctionFiles.Add( new CustomFunctionMetadata( cisCustomFunctionFile, true ) );
            }
        }
        private void LoadNouvlrProfiles()
        {
            foreach ( var nouvlrCustomFunctionFile in ProfileService.EnumerateCustomClearanceProfiles( ".nouvlr" ) )
            {
                NouvlrCustomFunctionFiles.Add( new CustomFunctionMetadata( nouvlrCustomFunctionFile, true ) );
            }
        }


        public ICommand SaveDxfSettingsCommand
        {
            get
            {
                // Created once on first access. It captures the export setting, entry ID and
                // template ID, which are readonly, so later reads see the same values.
                return _saveDxfSettingsCommand ?? (_saveDxfSettingsCommand = new SaveDxfSettingsCommand( this, _export2DSetting, _exportEntryID, _templateID ));
            }
        }
        public ICommand DynamicClearanceProfileSelectedCommand
        {
            get { return _dynamicClearanceProfileSelectedCommand ?? (_dynamicClearanceProfileSelectedCommand = new DynamicClearanceProfileSelectedCommand( this )); }
        }
        public ICommand RemoveDynamicProfileCommand
        {
            get
            {
                // The command is tied to SelectedDynamicProfile through ListenOn. Its CanExecute
                // is true only for a non-null selection, so the X button follows the current
                // gauge.
                return _removeDynamicProfileCommand ?? (_removeDynamicProfileCommand = new DelegateCommand( RemoveDynamicProfileExecute, RemoveDynamicProfileCanExecute, nameof(RemoveDynamicProfileCommand) )
                    .ListenOn( this, vm => vm.SelectedDynamicProfile ));
            }
        }

        private bool RemoveDynamicProfileCanExecute( object parameter )
        {
            return SelectedDynamicProfile != null;
        }
        private void RemoveDynamicProfileExecute( object parameter )
        {
            // Going through the setter also clears DxfSetting.DynamicClearanceFile and notifies
            // the bound label.
            SelectedDynamicProfile = null;
        }
    }
}
