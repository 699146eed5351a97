/*
 * Lets the user edit a WinLueSetting in a dialog. The view model copies four required text fields
 * onto the setting, checks that they are non-empty, and offers pick lists for enums, tracks and
 * objects. The view builds one of two view models. The template one leaves the track row hidden.
 * The export-entry one also loads track files that are loaded and carry metadata, and shows the
 * track row. Both constructors fill every collection and flag before the view assigns DataContext,
 * so Objects, Tracks and ShowTrack need no change notification for the first bindings. Saving goes
 * through SaveWinLueSettingsCommand, which receives the window as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.WinLue;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    /// <summary>
    /// Interaction logic for WinLueSettingView
    /// </summary>
    public partial class WinLueSettingsView : Window
    {
        /// <summary>
        /// Template use: the view model gets no export setting and entry ID 0, so the track row
        /// stays hidden.
        /// </summary>
        public WinLueSettingsView(WinLueSetting winLueSetting, int templateID = 0)
        {
            InitializeComponent();
            DataContext = new WinLueSettingsViewModel(winLueSetting, templateID);
        }

        /// <summary>
        /// Export-entry use: the view model fills the track list and keeps the export setting and
        /// entry ID for the save command.
        /// </summary>
        public WinLueSettingsView(IExport2DSetting export2DSetting, WinLueSetting winLueSetting, long exportEntryID)
        {
            InitializeComponent();
            DataContext = new WinLueSettingsViewModel(export2DSetting, winLueSetting, exportEntryID);
        }
    }

    public class WinLueSettingsViewModel : ValidatableViewModelBase<WinLueSettingsViewModel>
    {
        /// <summary>
        /// Null when the template constructor is used; it is passed on to the save command
        /// unchanged.
        /// </summary>
        private readonly IExport2DSetting _export2DSetting;
        private readonly long _exportEntryID;
        /// <summary>
        /// Stays 0 when the export-entry constructor is used, because it chains without a template
        /// ID.
        /// </summary>
        private readonly int _templateID;
        /// <summary>
        /// Backing fields for the four validated properties; each setter also copies its value into
        /// WinLueSetting.
        /// </summary>
        private string _dbRouteName;
        private string _editor;
        private string _startNodeDescription;
        private string _endNodeDescription;
        private ICommand _saveWinLueSettingsCommand;
        private string _newWinLueObject;

        /// <summary>
        /// Fixed object names offered in the Object combo box; the constructor merges in database
        /// values and sorts the whole list.
        /// </summary>
        private static readonly string[] ObjectValues = new string[]
        {
            "Abspannseil",
            "Absperrung",
            "Ampel",
            "Andreaskreuz",
            "Anschluss",
            "Antenne",
            "Anzeigetafel",
            "Aufzug",
            "Ausleger",
            "Aussteigebühne",
            "Blinklichtanlage",
            "Bremsprobesäule",
            "Brücke",
            "Bstg",
            "BÜ-Einschaltkasten",
            "BÜ-Tafel",
            "Dach",
            "Drehkreuz",
            "Einschaltkontakt",
            "Fahrsperre",
            "Felswand",
            "Fernsprecher",
            "Fundament",
            "Gasbehälter",
            "Gebäude",
            "Geländer",
            "Gleis Nr Tafel",
            "Gleisabstand",
            "Gleisbremse",
            "Gleissperre",
            "Hemmschuhhalter",
            "Hydrant",
            "Kabel",
            "Kabelkanal",
            "Kamera",
            "Kante ohne Engstelle",
            "Kantenstein",
            "Kasten",
            "km Stein",
            "km Tafel",
            "Krananlage",
            "Lademaß",
            "Lampe",
            "Lautsprecher",
            "Leitplanke",
            "Lichtmast",
            "LZB-Tafel",
            "Mast",
            "Mauer",
            "Pfeiler",
            "Pfosten",
            "Prellbock",
            "Rampe",
            "Rohr",
            "Rufsäule",
            "Schacht",
            "Schallschutzwand",
            "Schalter",
            "Schalthaus",
            "Schaltschrank",
            "Schienenfestpunkt",
            "Schild",
            "Schlauchhalter",
            "Schotterfang",
            "Schranke",
            "Schuppen",
            "Schutzschiene",
            "Seilzuggewicht",
            "Seilzughalterung",
            "Seilzugkasten",
            "Sensor",
            "Signal",
            "Signalbrücke",
            "Sockel",
            "Solarkollektor",
            "Sonstige",
            "Spiegel",
            "Streugutbehälter",
            "Stromschiene",
            "Stützmauer",
            "Tankanlage",
            "Tor",
            "Trennkasten",
            "Treppe",
            "TU",
            "Uhr",
            "Umstellgewicht",
            "Vorheizanlage",
            "Wasserkran",
            "Widerlager",
            "Wn-Antrieb",
            "Wn-Schild",
            "Wn-Signal",
            "Zaun",
            "Zuganzeiger",
        };


        public WinLueSettingsViewModel(WinLueSetting winLueSetting, int templateID = 0)
        {
            WinLueSetting = winLueSetting;
            _templateID = templateID;

            // Only non-empty stored values go through the setters. For a new setting these fields
            // stay null and fail the NotEmpty rules.
            if (!string.IsNullOrEmpty(winLueSetting.DBRouteName)) DbRouteName = winLueSetting.DBRouteName;
            if (!string.IsNullOrEmpty(winLueSetting.Editor)) Editor = winLueSetting.Editor;
            if (!string.IsNullOrEmpty(winLueSetting.StartNodeDescription)) StartNodeDescription = winLueSetting.StartNodeDescription;
            if (!string.IsNullOrEmpty(winLueSetting.EndNodeDescription)) EndNodeDescription = winLueSetting.EndNodeDescription;

            ShowTrack = false;
            // Always overwrites ClearanceFile. The profile is found by an exact, case-sensitive
            // name match, and when none matches the file becomes null.
            var clearanceProfile = ProfileService.EnumerateProfiles().FirstOrDefault(p => p.Name.Equals("Clearance DB-Standard"));
            WinLueSetting.ClearanceFile = clearanceProfile?.Filename;

            // Fixed names are added first, then database names that are non-empty and not yet
            // present, so each name appears only once. A database value equal to a fixed entry is
            // skipped.
            foreach (var objectValue in ObjectValues)
                Objects.Add(objectValue);

            foreach (var winLueObject in ScanOfficeDatabase.GetWinLueObjects())
            {
                if(!Objects.Contains(winLueObject) && !string.IsNullOrEmpty(winLueObject))
                    Objects.Add(winLueObject);
            }

            // Replaces the collection with a copy sorted in the default culture-aware string
            // order. This runs before the view sets DataContext, so the binding sees the sorted
            // list.
            Objects = new ObservableCollection<string>(Objects.OrderBy(s => s));
        }

        /// <summary>
        /// Chains to the template constructor with template ID 0, then enables the track row and
        /// fills Tracks.
        /// </summary>
        public WinLueSettingsViewModel(IExport2DSetting export2DSetting, WinLueSetting winLueSetting, long exportEntryID) : this(winLueSetting)
        {
            _exportEntryID = exportEntryID;
            _export2DSetting = export2DSetting;
            ShowTrack = true;
            LoadTracks();
        }

        private void LoadTracks()
        {
            // The null-conditional makes the whole chain null when no ProjectExplorerTool instance
            // exists. Tracks then stays empty.
            var trackFiles = ProjectExplorerTool.Instance?.TracksRootNode.TrackFiles
                .Where(w => w.FileContentStatus == FileContentStatus.Loaded
                            && w.Track != null
                            && w.Track.Metadata.HasMetadata)
                .ToArray();
            if (trackFiles == null)
                return;

            // The foreach casts each element to TrackNodeViewModel; the combo box lists their full
            // paths.
            foreach (TrackNodeViewModel trackFile in trackFiles)
            {
                Tracks.Add(trackFile.FullPath);
            }

            // Defaults to the first path only when no track is stored yet, so an earlier choice is
            // kept as stored.
            if (string.IsNullOrEmpty(WinLueSetting.Track) && Tracks.Count > 0)
                WinLueSetting.Track = Tracks.First();
        }

        public WinLueSetting WinLueSetting { get; }

        public bool ShowTrack { get; set; }

        /// <summary>
        /// Each access enumerates the enum values afresh; they feed the combo boxes bound to the
        /// matching WinLueSetting properties.
        /// </summary>
        public static IEnumerable<DirectionSign> DirectionSigns => Enum.GetValues(typeof(DirectionSign)).Cast<DirectionSign>();

        public static IEnumerable<Database> Databases => Enum.GetValues(typeof(Database)).Cast<Database>();

        public static IEnumerable<Bottleneck> Bottlenecks => Enum.GetValues(typeof(Bottleneck)).Cast<Bottleneck>();

        public string DbRouteName
        {
            get => _dbRouteName;
            // The equality check skips redundant writes and notifications. Because the view
            // updates on every keystroke, WinLueSetting.DBRouteName follows the text box as the
            // user types.
            set
            {
                if (value == _dbRouteName) return;
                _dbRouteName = value;
                WinLueSetting.DBRouteName = value;
                OnPropertyChanged();
            }
        }

        public string Editor
        {
            get => _editor;
            // Same mirroring as DbRouteName, into WinLueSetting.Editor.
            set
            {
                if (value == _editor) return;
                _editor = value;
                WinLueSetting.Editor = value;
                OnPropertyChanged();
            }
        }

        public string StartNodeDescription
        {
            get => _startNodeDescription;
            // Same mirroring as DbRouteName, into WinLueSetting.StartNodeDescription.
            set
            {
                if (value == _startNodeDescription) return;
                _startNodeDescription = value;
                WinLueSetting.StartNodeDescription = value;
                OnPropertyChanged();
            }
        }

        public string EndNodeDescription
        {
            get => _endNodeDescription;
            // Same mirroring as DbRouteName, into WinLueSetting.EndNodeDescription.
            set
            {
                if (value == _endNodeDescription) return;
                _endNodeDescription = value;
                WinLueSetting.EndNodeDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first access and then reused. It captures the export setting, entry ID and
        /// template ID, which the constructors have already fixed by then.
        /// </summary>
        public ICommand SaveWinLueSettingsCommand => _saveWinLueSettingsCommand ??= new SaveWinLueSettingsCommand(this, _export2DSetting, _exportEntryID, _templateID);

        public ObservableCollection<string> Objects { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// New Object to save into DB
        /// </summary>
        public string NewWinLueObject
        {
            get => _newWinLueObject;
            // Every assignment writes WinLueSetting.Object, even an unchanged or empty value. A
            // typed name not yet in Objects is added so it appears in the drop-down, but no
            // property change is raised. The view commits this value only on lost focus.
            set
            {
                WinLueSetting.Object = value;

                if (_newWinLueObject != value)
                    _newWinLueObject = value;

                if (!Objects.Contains(value) && !string.IsNullOrEmpty(value))
                    Objects.Add(value);
            }
        }

        /// <summary>
        /// Plain list filled once by LoadTracks before binding; it stays empty for the template
        /// constructor.
        /// </summary>
        public List<string> Tracks { get; } = new List<string>();

        /// <summary>
        /// Builds a new validator on each call. The four properties bound with
        /// ValidatesOnNotifyDataErrors must be non-empty, and FluentValidation's NotEmpty rejects
        /// null and whitespace-only strings as well.
        /// </summary>
        protected override IValidator<WinLueSettingsViewModel> Validator()
        {
            var validator = new InlineValidator<WinLueSettingsViewModel>();

            validator.RuleFor(vm => vm.Editor).NotEmpty();
            validator.RuleFor(vm => vm.DbRouteName).NotEmpty();
            validator.RuleFor(vm => vm.StartNodeDescription).NotEmpty();
            validator.RuleFor(vm => vm.EndNodeDescription).NotEmpty();

            return validator;
        }
    }
}
