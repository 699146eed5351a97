/*
 * Holds the state of the clear-route settings dialog: the setting being edited, four track
 * records, the file-extension and distance-unit choices, and flags for the track grid, tracks 2 to
 * 4 and hidden cant and radius. The first constructor always starts from fallback tracks. The
 * second also records the export context and reloads an already stored setting with its tracks
 * from the database. Each EnableTrack flag writes its opposite into that track's IgnoreTrack,
 * which keeps the checkboxes and the records in step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.ClearRoute;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    public class ClearRouteSettingsViewModel : ValidatableViewModelBase<ClearRouteSettingsViewModel>
    {
        public ClearRouteSetting ClearRouteSetting { get; }
        private ICommand _saveClearRouteSettingsCommand;

        public ClearRouteTrack ClearRouteTrack1 { get; set; }
        public ClearRouteTrack ClearRouteTrack2 { get; set; }
        public ClearRouteTrack ClearRouteTrack3 { get; set; }
        public ClearRouteTrack ClearRouteTrack4 { get; set; }

        public List<string> FileExtensions { get; } = new List<string>();
        public List<string> DistanceBase { get; } = new List<string>();

        private readonly Ui.Core.DataTree.Profiles2D.IExport2DSetting _export2DSetting;
        private readonly long _exportEntryID;
        private readonly int _templateID;

        private bool _showTracks;
        private bool _enableTrack2;
        private bool _enableTrack3;
        private bool _enableTrack4;
        private bool _hideCantAndRadius;

        public bool HideCantAndRadius
        {
            get => _hideCantAndRadius;
            set
            {
                if (value == _hideCantAndRadius) return;
                _hideCantAndRadius = value;
                OnPropertyChanged(nameof(HideCantAndRadius));
            }
        }

        public bool ShowTracks
        {
            get => _showTracks;
            set
            {
                if (value == _showTracks) return;
                _showTracks = value;
                OnPropertyChanged(nameof(ShowTracks));
            }
        }

        /// <summary>
        /// ClearRouteTrack2 must be set before the first write. Both constructors assign all four
        /// tracks before touching any flag.
        /// </summary>
        public bool EnableTrack2
        {
            get => _enableTrack2;
            set
            {
                // A write equal to the current flag returns early and leaves IgnoreTrack as it is.
                // Because the flag starts false, a loaded track that is already ignored keeps its
                // value.
                if (value == _enableTrack2) return;
                _enableTrack2 = value;
                ClearRouteTrack2.IgnoreTrack = !value;
                OnPropertyChanged(nameof(EnableTrack2));
            }
        }

        public bool EnableTrack3
        {
            get => _enableTrack3;
            set
            {
                if (value == _enableTrack3) return;
                _enableTrack3 = value;
                ClearRouteTrack3.IgnoreTrack = !value;
                OnPropertyChanged(nameof(EnableTrack3));
            }
        }

        public bool EnableTrack4
        {
            get => _enableTrack4;
            set
            {
                if (value == _enableTrack4) return;
                _enableTrack4 = value;
                ClearRouteTrack4.IgnoreTrack = !value;
                OnPropertyChanged(nameof(EnableTrack4));
            }
        }

        public ClearRouteSettingsViewModel(ClearRouteSetting clearRouteSetting, int templateID = 0)
        {
            ClearRouteSetting = clearRouteSetting;
            _templateID = templateID;
            // The order gives indexes their meaning: the view treats FileExtensions index 1 as the
            // single-track format and compares the unit text with "M".
            FileExtensions.AddRange(EnumExtension.GetEnumDescription(typeof(ClearRouteFileExtension)));
            DistanceBase.Add("M");
            DistanceBase.Add("K");

            // Ensures the track properties are never null, even for a new setting. Only track 1
            // gets false as the second argument.
            ClearRouteTrack1 = TemplateHelper.FallbackClearRouteTrack(1, false);
            ClearRouteTrack2 = TemplateHelper.FallbackClearRouteTrack(2, true);
            ClearRouteTrack3 = TemplateHelper.FallbackClearRouteTrack(3, true);
            ClearRouteTrack4 = TemplateHelper.FallbackClearRouteTrack(4, true);
        }

        /// <summary>
        /// Runs the first constructor first, so the template ID is 0 and fallback tracks exist
        /// before anything is loaded.
        /// </summary>
        public ClearRouteSettingsViewModel(IExport2DSetting export2DSetting, ClearRouteSetting clearRouteSetting, long exportEntryID) : this(clearRouteSetting)
        {
            _exportEntryID = exportEntryID;
            _export2DSetting = export2DSetting;
            // The track grid is shown only when the context is an ExportEntryViewModel. Any other
            // IExport2DSetting leaves ShowTracks false.
            if (export2DSetting is ExportEntryViewModel)
            {
                ShowTracks = true;
            }

            // A positive SettingID marks a stored setting. It is replaced by the copy read with
            // its tracks, so later edits go to that object rather than the one passed in.
            if (clearRouteSetting.SettingID > 0)
            {
                ClearRouteSetting = ScanOfficeDatabase.GetClearRouteSettingWithTracks(clearRouteSetting.SettingID);
                // Tracks are matched by OrderNumber. With duplicates the first one wins, and a
                // missing number falls back to a default track. For example, stored tracks
                // numbered 1 and 3 give fallbacks for tracks 2 and 4.
                var track1 = ClearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(1));
                var track2 = ClearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(2));
                var track3 = ClearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(3));
                var track4 = ClearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(4));
                ClearRouteTrack1 = track1 ?? TemplateHelper.FallbackClearRouteTrack(1, false);
                ClearRouteTrack2 = track2 ?? TemplateHelper.FallbackClearRouteTrack(2, true);
                ClearRouteTrack3 = track3 ?? TemplateHelper.FallbackClearRouteTrack(3, true);
                ClearRouteTrack4 = track4 ?? TemplateHelper.FallbackClearRouteTrack(4, true);
                EnableTrack2 = !ClearRouteTrack2.IgnoreTrack;
                EnableTrack3 = !ClearRouteTrack3.IgnoreTrack;
                EnableTrack4 = !ClearRouteTrack4.IgnoreTrack;
            }
        }

        /// <summary>
        /// Created once on first read. The captured fields are all readonly, so the cached command
        /// cannot go stale.
        /// </summary>
        public ICommand SaveClearRouteSettingsCommand =>
            _saveClearRouteSettingsCommand ?? (_saveClearRouteSettingsCommand = new SaveClearRouteSettingsCommand(this, _export2DSetting, _exportEntryID, _templateID));

        /// <summary>
        /// An InlineValidator with no rules, so validating this view model reports no failures.
        /// </summary>
        protected override IValidator<ClearRouteSettingsViewModel> Validator()
        {
            return new InlineValidator<ClearRouteSettingsViewModel>();
        }
    }
}
