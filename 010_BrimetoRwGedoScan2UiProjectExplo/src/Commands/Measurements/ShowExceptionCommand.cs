/*
 * Shows the latest background job failure of one measurement node in an exception dialog,
 * attaching the project's log files plus the job-specific log stored beside the node's
 * preprocessed data when that file exists. DoExecute takes the first BackgroundJobException from
 * the node's message list, and GetLogFile maps the job type to a path in the node's preprocessed
 * folder. The message is removed after the dialog closes, so the next execution shows the
 * following exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public class ShowExceptionCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurementNodeViewModel;

        public ShowExceptionCommand(MeasurementNodeViewModel measurementNodeViewModel)
        {
            _measurementNodeViewModel = measurementNodeViewModel;
        }

        protected override void DoExecute(object parameter)
        {
            // The null-conditional covers a missing node, and only BackgroundJobException entries
            // count, so other kinds of messages in the list are skipped.
            var lastBackgroundJobException = _measurementNodeViewModel?.BackgroundJobMessages.OfType<BackgroundJobException>().FirstOrDefault();
            if (lastBackgroundJobException == null)
                return;
            var logFiles = Appdata.EnumerateLogFiles(onlyReadable: true, excludeCurrent: false).ToList();
            var logFileName = GetLogFile(_measurementNodeViewModel, lastBackgroundJobException.JobType);
            if (logFileName != null)
            {
                var logFile = new FileInfo(logFileName);
                // A job log that was never written is not attached.
                if (logFile.Exists) logFiles.Add(logFile);
            }
           
            ExceptionDialog.ShowDialog(lastBackgroundJobException.Exception, "support@vendor.example", logFiles);
            // Because this runs after the modal dialog returns, a repeated execution moves on to
            // the next exception, and with none left the command does nothing.
            _measurementNodeViewModel.BackgroundJobMessages.Remove(lastBackgroundJobException);
        }
        
        private static string GetLogFile(MeasurementNodeViewModel node, BackgroundJobType jobType)
        {
            var gedoScan2Project = GedoScan2Project.Current;
            if (node == null || gedoScan2Project == null)
                return null;
            var preprocessedDirectory = gedoScan2Project.PreprocessedDirectory;
            var header = node.Header;
            string filename;
            // Only preprocessing and synchronization have per-measurement logs; for example, a
            // synchronization failure on node header M1 yields
            // PreprocessedDirectory/M1/synchronization.log, while any other job type returns null
            // and only the general log files are shown.
            switch (jobType)
            {
                case BackgroundJobType.Preprocessing:
                    filename = Path.Combine(preprocessedDirectory, header, PreprocessingJob.PreprocessingLogFile);
                    break;
                case BackgroundJobType.Synchronization:
                    filename = Path.Combine(preprocessedDirectory, header, SynchronizationJob.SynchronizationLogFile);
                    break;
                default:
                   filename = null;
                   break;
            }
            return filename;
        }
    }
}
