/*
 * Holds the template list for the export dialog, loaded through CsvTemplateHelper from the user
 * and common paths, and selects the first template. The add and edit commands open
 * SelectHeaderDialog with the window passed as the command parameter, then reload the resulting
 * template by name and select it. Remove deletes the template through the helper and selects the
 * next one. Each selection change rebuilds the Headers preview.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    public class ExportGenericCsvViewModel : ViewModelBase
    {
        private readonly string _userTemplatePath;
        private bool       _exportHeaders = true;
        private string     _headers;

        private readonly CsvTemplateHelper _csvTemplateHelper;

        private GenericCsvExportTemplate _selectedTemplate;
        private ObservableCollection<GenericCsvExportTemplate> _templates = new ObservableCollection<GenericCsvExportTemplate>();

        public ICommand ShowEditCsvTemplateCommand
        {
            get
            {
                // A new command is built on every get. It can run only while a template is
                // selected.
                return (new DelegateCommand(ShowEdit,  _ => SelectedTemplate!=null, nameof(ShowEditCsvTemplateCommand)))
                    .ListenOn<ExportGenericCsvViewModel, GenericCsvExportTemplate>(this, vm => SelectedTemplate);
            }
        }

        public ICommand ShowAddCsvTemplateCommand
        {
            get
            {
                return (new DelegateCommand(ShowAdd, nameof(ShowAddCsvTemplateCommand)));
            }
        }

        public ICommand RemoveCsvTemplateCommand
        {
            get
            {
                return (new DelegateCommand(RemoveCsvTemplate,  _ => SelectedTemplate!=null, nameof(RemoveCsvTemplateCommand)))
                    .ListenOn<ExportGenericCsvViewModel, GenericCsvExportTemplate>(this, vm => SelectedTemplate);
            }
        }

        public ObservableCollection<GenericCsvExportTemplate> Templates
        {
            get => _templates;
            set
            {
                if (value == _templates)
                {
                    return;
                }

                _templates = value;
                this.OnPropertyChanged(nameof(Templates));
            }
        }


        /// <summary>
        /// Leaves Templates empty and both the template helper and the user path unset.
        /// </summary>
        public ExportGenericCsvViewModel() { }

        public ExportGenericCsvViewModel(string commonTemplatePath, string userTemplatePath)
        {
            _userTemplatePath  = userTemplatePath;
            _csvTemplateHelper = new CsvTemplateHelper(userTemplatePath, commonTemplatePath);

            Templates = new ObservableCollection<GenericCsvExportTemplate>(_csvTemplateHelper.GetTemplates());
            // This is null when the helper returns no templates.
            SelectedTemplate = Templates.FirstOrDefault();
        }

        private void ShowAdd(object obj)
        {
            // The parameter must be a Window, and the XAML passes the enclosing window; anything
            // else throws ApplicationException.
            var owner = (obj as Window) ?? throw new System.ApplicationException();
            var dialog   = new SelectHeaderDialog(_userTemplatePath, owner);
            if (!(dialog.ShowDialog() ?? false))
                return;


            // Reads the saved template back by the name entered in the dialog and adds it only if
            // the list does not already contain it, so a repeated name gives no duplicate entry.
            GenericCsvExportTemplate template = _csvTemplateHelper.GetTemplate(dialog.TemplateName);

            if (!Templates.Contains(template))
            {
                Templates.Add(template);
            }
            SelectedTemplate = template;
        }

        private void ShowEdit(object obj)
        {
            var owner = (obj as Window) ?? throw new System.ApplicationException();

            var dialog = new SelectHeaderDialog(_userTemplatePath, owner, SelectedTemplate);
            if (!(dialog.ShowDialog() ?? false))
                return;

            // Reloads the whole list so it shows the edit. The old selection's name is read before
            // SelectedTemplate is replaced.
            Templates = new ObservableCollection<GenericCsvExportTemplate>(_csvTemplateHelper.GetTemplates());
            SelectedTemplate = _csvTemplateHelper.GetTemplate(SelectedTemplate.TemplateName);
        }


        public GenericCsvExportTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // Assigning the same reference again raises no notification and leaves Headers as
                // it is.
                if (value == _selectedTemplate)
                {
                    return;
                }
                _selectedTemplate = value;
                if (value != null)
                {
                    // Joins each column's translated header type with ";", so two columns
                    // translated "A" and "B" give "A;B". A null selection keeps the previous
                    // preview.
                    Headers = string.Join(";", SelectedTemplate.Columns.Select(t => CsvTemplateHelper.GetTranslation(t.ExportHeaderType)));
                }
                this.OnPropertyChanged(nameof(SelectedTemplate));
            }
        }

        public string Headers
        {
            get => _headers;
            set
            {
                if (value == _headers)
                {
                    return;
                }

                _headers = value;
                this.OnPropertyChanged(nameof(Headers));
            }
        }

        /// <summary>
        /// Starts as true and notifies only when the value actually changes.
        /// </summary>
        public bool ExportHeaders
        {
            get => _exportHeaders;
            set
            {
                if (value == _exportHeaders)
                {
                    return;
                }

                _exportHeaders = value;
                this.OnPropertyChanged(nameof(ExportHeaders));
            }
        }

        private void RemoveCsvTemplate(object obj)
        {
	        // The helper removes the template while SelectedTemplate still refers to it. Then the
	        // list drops it and selects the first remaining template, or null when the list is
	        // empty.
	        _csvTemplateHelper.RemoveCsvTemplate(SelectedTemplate);
	        Templates.Remove(SelectedTemplate);
	        SelectedTemplate = Templates.FirstOrDefault();
        }
    }
}
