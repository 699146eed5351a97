/*
 * View model behind the export options dialog: it watches every option for changes to HasErrors
 * and keeps OK disabled while any option that reports errors has one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options {
    public sealed class ExportScansOptionsViewModel : ViewModelBase {
        private CommandBase _okCommand;

        public ExportScansOptionsViewModel(IExportScanOption[] options) {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            // An empty option list is rejected; formats without options never open this dialog.
            if (options.Length == 0) {
                throw new InvalidOperationException(options.Length.ToString());
            }

            foreach (IExportScanOption property in options) {
                property.PropertyChanged += OnOptionChanged;
            }
        }

        public IExportScanOption[] Options { get; }

        public bool HasErrors => Options.OfType<INotifyDataErrorInfo>().Any(a => a.HasErrors);

        private void OnOptionChanged(object sender, PropertyChangedEventArgs e) {
            // Only HasErrors changes matter here, since other option edits do not affect whether
            // OK is allowed.
            if (e.PropertyName == nameof(HasErrors)) {
                OnPropertyChanged(nameof(HasErrors));
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        public CommandBase OkCommand =>
            _okCommand ?? (_okCommand = new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand)));

        private bool OkCanExecute(object obj) {
            return !HasErrors;
        }

        /// <summary>
        /// The bound command parameter is the dialog window itself, so setting DialogResult closes
        /// it with true.
        /// </summary>
        private void OkExecute(object obj) {
            if (!HasErrors) {
                ((Window)obj).DialogResult = true;
            }
        }
    }
}
