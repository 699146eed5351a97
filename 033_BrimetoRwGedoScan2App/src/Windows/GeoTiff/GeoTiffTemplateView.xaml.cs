/*
 * Edits a GeoTIFF export template as a list of tags plus a required description. For each tag, the
 * window adds a TagFieldView to pnlTags and the same tag object to the view model's Tags list, so
 * the two grow and shrink together, last item first. An incoming tag named Description is pulled
 * out into the Description property instead of being shown as a field. Saving validates the
 * description, writes tags and description to the template file in the user's export directory,
 * notifies listeners through the message bus and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FluentValidation;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.App.Windows.GeoTiff
{
    /// <summary>
    /// Interaction logic for GeoTiffTemplateView.xaml
    /// </summary>
    public partial class GeoTiffTemplateView : Window
    {
        private readonly GeoTiffTemplateViewModel _viewModel;
        public GeoTiffTemplateView(string templateFile = null, GeoTiffTag[] geoTiffTags = null, int templateID = 0)
        {
            InitializeComponent();
            _viewModel = new GeoTiffTemplateViewModel { TemplateID = templateID, TemplateFile = templateFile };
            this.DataContext = _viewModel;
            InitTags(geoTiffTags);
        }

        private void AddTag_Button_Click(object sender, RoutedEventArgs e)
        {
            AddTag(null);
        }
        private void RemoveTag_Button_Click(object sender, RoutedEventArgs e)
        {
            RemoveTag();
        }

        private void InitTags(GeoTiffTag[] geoTiffTags)
        {
            // With no tags supplied, a single empty tag is added, so a new template opens with one
            // field to fill.
            if (geoTiffTags == null)
            {
                AddTag();
                return;
            }
            foreach (var tag in geoTiffTags)
            {
                AddTag(tag);
            }
        }

        private void AddTag(GeoTiffTag geoTiffTag = null)
        {
            var tag = geoTiffTag ?? new GeoTiffTag();
            // Only incoming tags are checked for the Description name; a fresh blank tag always
            // becomes a field.
            if (geoTiffTag != null && tag.TagName.Equals("Description"))
            {
                _viewModel.Description = tag.TagValue;
                return;
            }
            _viewModel.Tags.Add(tag);
            // Field numbers are 1-based and taken from the current panel count; for example, with
            // two fields present the new one is numbered 3.
            pnlTags.Children.Add(new TagFieldView(tag, pnlTags.Children.Count + 1));
        }

        private void RemoveTag()
        {
            if (pnlTags.Children.Count <= 0)
            {
                return;
            }

            // Removes the last tag and the last field together, so the list and the panel stay
            // index-aligned; the count check makes removal on an empty panel do nothing.
            _viewModel.Tags.Remove(_viewModel.Tags[^1]);
            pnlTags.Children.Remove(pnlTags.Children[^1]);
        }
    }

    public class GeoTiffTemplateViewModel : ValidatableViewModelBase<GeoTiffTemplateViewModel>
    {
        private SaveGeoTiffTemplateCommand _saveGeoTiffTemplateCommand;
        public int TemplateID;
        public string TemplateFile { get; set; }
        public List<GeoTiffTag> Tags = new();

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description)
                {
                    return;
                }

                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        protected override IValidator<GeoTiffTemplateViewModel> Validator()
        {
            var validator = new InlineValidator<GeoTiffTemplateViewModel>();
            // Saving is blocked while Description is null, empty or whitespace only.
            validator.RuleFor(vm => vm.Description).NotEmpty();
            return validator;
        }

        public ICommand SaveGeoTiffTemplateCommand =>
            _saveGeoTiffTemplateCommand ?? (_saveGeoTiffTemplateCommand = new SaveGeoTiffTemplateCommand(this));
    }

    public class SaveGeoTiffTemplateCommand : CommandBase
    {
        private readonly GeoTiffTemplateViewModel _viewModel;
        public SaveGeoTiffTemplateCommand(GeoTiffTemplateViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        protected override void DoExecute(object parameter)
        {
            _viewModel.ValidateAll();
            if (_viewModel.HasErrors)
            {
                return;
            }

            // An existing file for this template ID in the user export directory takes precedence;
            // the path given at construction is used only when none is found.
            var templateFilePath = TemplateHelper.GetTemplateFile(ProfileService.UserExportDirectory, _viewModel.TemplateID);
            if (string.IsNullOrEmpty(templateFilePath))
            {
                templateFilePath = _viewModel.TemplateFile;
            }
            var templateHelper = new TemplateHelper(templateFilePath,_viewModel.TemplateID);
            templateHelper.SaveGeoTiffTemplate(_viewModel.Tags.ToArray(), _viewModel.Description, ProfileService.UserExportDirectory);
            // Listeners for GeoTIFF collection changes are notified only after the file is
            // written; the window closes only when it was passed as the parameter.
            MessageBus.RaiseGeoTiffCollectionChanged(this);
            (parameter as Window)?.Close();
        }
    }
}
