/*
 * Presents one upload-service Execution as a bindable job. Id, project id and point cloud name are
 * captured once in the constructor. Status, progress, messages and the view link read through to
 * the Execution currently held. The monitor worker passes each freshly polled Execution to
 * NeedsUpdate and, when that returns true, to UpdateProperties. UpdateProperties swaps the held
 * Execution and raises change notifications for every property that reads through to it.
 */
using System;
using System.Text;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Commands;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring
{
    public sealed class SeuratUploadJobViewModel : ViewModelBase, ISeuratUploadJob
    {
        /// <summary>
        /// Replaced by UpdateProperties. The constructor rejects null.
        /// </summary>
        private Execution _value;
        private ICommand _deleteJobCommand;

        public SeuratUploadJobViewModel(Execution value)
        {
            _value = value ?? throw new ArgumentNullException(nameof(value));
            this.Id = value.Id;
            // A missing input parameter becomes an empty string, so bindings and ToString get text
            // instead of null.
            this.BrimetoConnectProjectId = value.GetBrimetoConnectProjectId() ?? string.Empty;
            this.UploadPointCloudName = value.GetUploadPointCloudName() ?? string.Empty;
        }

        /// <summary>
        /// Returns the upload-service's execution id.
        /// </summary>
        internal string Id
        {
            get;
        }

        /// <summary>
        /// Gets the target BrimetoConnect project id.
        /// </summary>
        public string BrimetoConnectProjectId
        {
            get;
        }

        /// <summary>
        /// Gets the UploadPointCloud name.
        /// </summary>
        public string UploadPointCloudName
        {
            get;
        }

        /// <inheritdoc />
        public ExecutionStatus Status => _value.Status;

        /// <inheritdoc />
        public int Progress => _value.Progress;

        /// <inheritdoc />
        public string ProgressMessage => _value.ProgressMessage;

        /// <inheritdoc />
        public string StatusUpdateReason => _value.StatusUpdateReason;

        /// <inheritdoc />
        public string ErrorMessage
        {
            get
            {
                // Only a failed execution exposes an error. Otherwise this returns null, and
                // ToString falls back to ProgressMessage.
                if (_value.Status != ExecutionStatus.Fail)
                {
                    return null;
                }

                return _value.StatusUpdateReason;
            }
        }

        /// <inheritdoc />
        public Uri ViewInConnectUri => _value.GetViewInConnectUri();

        /// <summary>
        /// Returns whether the representing execution does NOT match the <paramref name="updated"/> argument.
        /// </summary>
        internal bool NeedsUpdate(Execution updated)
        {
            if (ReferenceEquals(updated, _value))
            {
                return true;
            }

            var current = _value;

            // Only these three values are compared. An update that changes only StatusUpdateReason
            // or the output parameters returns false, and that update is not applied.
            return current.Status != updated.Status
                   || current.Progress != updated.Progress
                   || current.ProgressMessage != updated.ProgressMessage;
        }

        /// <summary>
        /// Updates the representing execution and raises the <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        internal void UpdateProperties(Execution updated)
        {
            // Notifies every property that reads through to the held Execution, because any of
            // them may have changed together with the compared fields.
            _value = updated;

            this.OnPropertyChanged(nameof(Status));
            this.OnPropertyChanged(nameof(Progress));
            this.OnPropertyChanged(nameof(ProgressMessage));
            this.OnPropertyChanged(nameof(StatusUpdateReason));
            this.OnPropertyChanged(nameof(ErrorMessage));
            this.OnPropertyChanged(nameof(ViewInConnectUri));
        }

        /// <inheritdoc />
        public ICommand DeleteJobCommand
            => _deleteJobCommand ??= new DeleteSeuratUploadExecutionCommand(this.Id);

        /// <inheritdoc />
        public override string ToString()
        {
            // Produces the text used in the worker's log messages, e.g. "Site A (p1) InProgress
            // 40% Uploading". For a failed job, the status reason replaces the progress message.
            var text = new StringBuilder(this.UploadPointCloudName);
            text.Append(' ');
            text.Append('(');
            text.Append(this.BrimetoConnectProjectId);
            text.Append(')');
            text.Append(' ');
            text.Append(this.Status);
            text.Append(' ');
            text.Append(this.Progress);
            text.Append('%');
            text.Append(' ');
            text.Append(this.ErrorMessage ?? this.ProgressMessage);
            return text.ToString();
        }
    }
}
