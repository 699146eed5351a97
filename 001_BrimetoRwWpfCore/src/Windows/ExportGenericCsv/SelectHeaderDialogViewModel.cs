/*
 * Lets the user pick which export header types become columns of a CSV template, and in what
 * order, then saves the template. One constructor seeds Items for a new template and the other for
 * an existing one. Drag and drop reorders Items through DragOver and Drop. The OK command checks
 * that TemplateName is not empty, builds the template from the ticked items in their current list
 * order, and hands it to CsvTemplateHelper.SaveTemplate along with IsNew.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Versioning;
using System.Windows;
using FluentValidation;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    public class SelectHeaderDialogViewModel : ValidatableViewModelBase<SelectHeaderDialogViewModel>, IDropTarget
    {
        private DelegateCommand _okCommand;
        private string _templateName;

        public string TemplateName
        {
            get => _templateName;
            set
            {
                // Returns without raising PropertyChanged when the value is unchanged, so bindings
                // are not refreshed for nothing.
                if (value == _templateName)
                    return;
                _templateName = value;
                OnPropertyChanged(nameof(TemplateName));
            }
        }

        public string FilePath { get; set; }

        public bool IsNew { get; set; }

        public ObservableCollection<ExportItem> Items { get; set; } = new();

        /// <summary>
        /// Leaves Items empty, so OkCanExecute stays false until items are added.
        /// </summary>
        public SelectHeaderDialogViewModel()
        {
        }

        public SelectHeaderDialogViewModel(string templatePath)
        {
            IsNew = true;
            FilePath = templatePath;

            // Every enum value is listed and ticked in enum order; with values A, B, C the list is
            // A✓, B✓, C✓.
            foreach (var header in (ExportHeaderType[])Enum.GetValues(typeof(ExportHeaderType)))
            {
                var item = new ExportItem()
                {
                    Header = CsvTemplateHelper.GetTranslation(header),
                    ExportHeaderType = header,
                    IsSelected = true
                };
                Items.Add(item);
            }
        }

        public SelectHeaderDialogViewModel(string templatePath, GenericCsvExportTemplate template)
        {
            IsNew = false;
            FilePath = templatePath;
            TemplateName = template.TemplateName;
            // The saved columns come first, ticked, in their saved order.
            foreach (var item in template.Columns.Select(value => new ExportItem()
                     {
                         Header = CsvTemplateHelper.GetTranslation(value.ExportHeaderType),
                         ExportHeaderType = value.ExportHeaderType,
                         IsSelected = true
                     }))
            {
                Items.Add(item);
            }
            // Remaining enum values follow, unticked; for saved columns C, A and enum A, B, C the
            // list becomes C✓, A✓, B✗.
            var columns = template.Columns.Select(v => v.ExportHeaderType);
            foreach (var header in ((ExportHeaderType[])Enum.GetValues(typeof(ExportHeaderType)))
                     .Where(h => !columns.Contains(h)))
            {
                var item = new ExportItem()
                {
                    Header = CsvTemplateHelper.GetTranslation(header),
                    ExportHeaderType = header,
                    IsSelected = false
                };
                Items.Add(item);
            }
        }

        [SupportedOSPlatform("windows")]
        public void DragOver(IDropInfo dropInfo)
        {
            // A highlighted move is offered only when both the dragged data and the item under the
            // pointer are ExportItem; otherwise the drop info is left untouched.
            var sourceItem = dropInfo?.Data as ExportItem;
            if (sourceItem == null || dropInfo.TargetItem is not ExportItem)
                return;

            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }

        [SupportedOSPlatform("windows")]
        public void Drop(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo?.Data as ExportItem;
            if (sourceItem == null || dropInfo.TargetItem is not ExportItem targetItem)
                return;

            // Move puts the source at the target's position, so dropping index 0 onto index 2 in
            // A, B, C gives B, C, A.
            var sourceIndex = Items.IndexOf(sourceItem);
            var targetIndex = Items.IndexOf(targetItem);

            if (sourceIndex >= 0 && targetIndex < Items.Count)
                Items.Move(sourceIndex, targetIndex);
        }

        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public DelegateCommand OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute);

        private void OkExecute(object parameter)
        {
            // ValidateAll runs the rules from Validator, and any error stops the save.
            ValidateAll();
            if (HasErrors)
                return;
            var template = new GenericCsvExportTemplate()
            {
                TemplateName = TemplateName,
                FileName = Path.Combine(FilePath, TemplateName)
            };
            // Column order follows the current Items order, so the dragged order becomes the CSV
            // column order.
            var selectedItems = Items.Where(i => i.IsSelected);
            foreach (var selectedItem in selectedItems)
            {
                template.Columns.Add(CsvTemplateHelper.GetExportColumn(selectedItem.ExportHeaderType));
            }

            // IsNew is true only when the first constructor was used.
            CsvTemplateHelper.SaveTemplate(template, IsNew);
        }

        private bool OkCanExecute(object parameter)
        {
            // OK is disabled while no item is ticked.
            return Items.Any(i => i.IsSelected);
        }

        protected override IValidator<SelectHeaderDialogViewModel> Validator()
        {
            // The only rule is that TemplateName must not be empty.
            var validator = new InlineValidator<SelectHeaderDialogViewModel>
            {
                v => v.RuleFor(vm => vm.TemplateName).NotEmpty()
            };
            return validator;
        }
    }
}
