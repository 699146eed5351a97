/*
 * Holds the state of the GeoTIFF tool panel: the template list and current choice, the four
 * corridor limits, the station range, a busy flag and the export command. Templates load in the
 * constructor and reload whenever the message bus reports a template collection change. The
 * default template comes first, relabelled Default, followed by the user templates, and the first
 * entry is selected. GeoTiffToolValidator checks the limits, and each limit setter also raises the
 * change for its partner so both sides of a pair are re-validated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FluentValidation;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.IO;


namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool
{
    public class GeoTiffTool : ValidatableAvalonToolBase<GeoTiffTool>, IAnalysisAvalonTool
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(GeoTiffTool));

        private const string AvalonContentId = "GeoTiffTool";
        private bool _isBusy;
        private AsyncCommandBase _exportGeoTiffCommand;
        private readonly PointCloud3DViewModel _viewModel;

        /// <summary>
        /// The default corridor is 6 wide, from -3 to 3, and 6 high, from -1 to 5.
        /// </summary>
        private double _boundsLeft = -3;
        private double _boundsRight = 3;
        private double _boundsBottom = -1;
        private double _boundsTop = 5;

        public IAnalysis3D ActiveAnalysis { get; set; }

        private Template _selectedTemplate;
        private List<Template> _templates;

        public Template SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (Equals(value, _selectedTemplate)) return;
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
            }
        }


        public List<Template> Templates
        {
            get => _templates;
            private set
            {
                // List equality is by reference, so every newly built list from GetTemplates
                // passes this check and notifies.
                if (Equals(value, _templates)) return;
                _templates = value;
                OnPropertyChanged(nameof(Templates));
            }
        }

        public List<GeoTiffTag> GeoTiffTags { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public StationRangeSelectionViewModel StationRange { get; }

        public GeoTiffTool(PointCloud3DViewModel pointCloud3D) : base(AvalonContentId)
        {
            _viewModel = pointCloud3D;
            // Obtained through GetOrCreate rather than constructed here.
            StationRange = StationRangeSelectionViewModel.GetOrCreate();
            // Subscribed before the first load, so every later collection change runs GetTemplates
            // again.
            MessageBus.GeoTiffTemplateCollectionChanged += MessageBusOnGeoTiffTemplateTemplateCollectionChanged;
            Templates = new List<Template>();
            GetTemplates();
        }

        private void MessageBusOnGeoTiffTemplateTemplateCollectionChanged(object sender, EventArgs e)
        {
            GetTemplates();
        }

        private void GetTemplates()
        {
            // The old list is emptied before the new one is assigned; if no templates are found,
            // SelectedTemplate keeps its previous value.
            Templates.Clear();
            var standardTemplate = TemplateHelper.GetDefaultTemplate(ExportType.GeoTiff, ProfileService.CommonExportDirectory);
            var templates = new List<Template>();
            // A missing default template is only logged, and the user templates are still loaded.
            if (standardTemplate == null)
            {
                Logger.Error("Standard template is missing");
            }
            else
            {
                // The default template's Description is overwritten on every load.
                standardTemplate.Description = "Default";
                templates.Add(standardTemplate);
            }

            var userTemplates = TemplateHelper.GetTemplates(ProfileService.UserExportDirectory,
                null,
                null,
                ExportType.GeoTiff);
            templates.AddRange(userTemplates);
            Templates = templates;
            if (Templates.Count > 0)
            {
                SelectedTemplate = Templates[0];
            }
        }
        #region Bounds
        public double BoundsLeft
        {
            get => _boundsLeft;
            set
            {
                // Each limit setter also notifies its partner, because the validator compares the
                // pair and the partner's error state depends on this value.
                _boundsLeft = value;
                OnPropertyChanged(nameof(BoundsLeft));
                OnPropertyChanged(nameof(BoundsRight));
            }
        }

        public double BoundsRight
        {
            get => _boundsRight;
            set
            {
                _boundsRight = value;
                OnPropertyChanged(nameof(BoundsRight));
                OnPropertyChanged(nameof(BoundsLeft));
            }
        }

        public double BoundsBottom
        {
            get => _boundsBottom;
            set
            {
                _boundsBottom = value;
                OnPropertyChanged(nameof(BoundsBottom));
                OnPropertyChanged(nameof(BoundsTop));
            }
        }

        public double BoundsTop
        {
            get => _boundsTop;
            set
            {
                _boundsTop = value;
                OnPropertyChanged(nameof(BoundsTop));
                OnPropertyChanged(nameof(BoundsBottom));
            }
        }


        #endregion

        /// <summary>
        /// Created on first access and then reused; it receives the point cloud view model and this
        /// tool.
        /// </summary>
        public ICommand ExportGeoTiffFileCommand => _exportGeoTiffCommand ?? (_exportGeoTiffCommand = new ExportGeoTiffCommand(_viewModel, this));

        protected override IValidator<GeoTiffTool> Validator()
        {
            return new GeoTiffToolValidator();
        }
    }

    /// <summary>
    /// Each pair needs strict ordering, so equal values fail both rules of that pair; e.g. left 2
    /// and right 2 give two errors.
    /// </summary>
    public class GeoTiffToolValidator : AbstractValidator<GeoTiffTool>
    {
        public GeoTiffToolValidator()
        {
            RuleFor(vm => vm.BoundsLeft).LessThan(vm => vm.BoundsRight);
            RuleFor(vm => vm.BoundsRight).GreaterThan(vm => vm.BoundsLeft);
            RuleFor(vm => vm.BoundsBottom).LessThan(vm => vm.BoundsTop);
            RuleFor(vm => vm.BoundsTop).GreaterThan(vm => vm.BoundsBottom);
        }
    }
}
