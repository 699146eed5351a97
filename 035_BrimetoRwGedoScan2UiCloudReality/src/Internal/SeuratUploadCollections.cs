/*
 * Holds the shared observable list of upload jobs and derives a combined progress pair from it.
 * Progress is the sum of the active jobs' percentages, and TotalProgress is 100 per active job,
 * with a minimum of 100. It subscribes to each job's PropertyChanged when the job is added and
 * unsubscribes when it is removed. Both values are recomputed when the list changes and when any
 * job reports a new Progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal
{
    internal sealed class SeuratUploadCollections : ViewModelBase, ISeuratUploadCollections
    {
        private int _progress;
        /// <summary>
        /// Starts at 100, so before any job exists the pair reads 0 of 100.
        /// </summary>
        private int _totalProgress = 100;

        public SeuratUploadCollections()
        {
            this.Uploads = new ObservableCollection<ISeuratUploadJob>();
            this.Uploads.CollectionChanged += this.UploadsOnCollectionChanged;
        }

        public ObservableCollection<ISeuratUploadJob> Uploads
        {
            get;
        }

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                this.OnPropertyChanged(nameof(Progress));
            }
        }

        public int TotalProgress
        {
            get => _totalProgress;
            set
            {
                _totalProgress = value;
                this.OnPropertyChanged(nameof(TotalProgress));
            }
        }

        private void UploadsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null NewItems or OldItems list is treated as empty.
            IEnumerable<ISeuratUploadJob> newJobs = e.NewItems?.OfType<ISeuratUploadJob>() ?? Array.Empty<ISeuratUploadJob>();
            foreach (var job in newJobs)
            {
                job.PropertyChanged += this.JobOnPropertyChanged;
            }

            IEnumerable<ISeuratUploadJob> oldJobs = e.OldItems?.OfType<ISeuratUploadJob>() ?? Array.Empty<ISeuratUploadJob>();
            foreach (var job in oldJobs)
            {
                job.PropertyChanged -= this.JobOnPropertyChanged;
            }

            // Raised here even though UpdateProgress also sets TotalProgress.
            this.OnPropertyChanged(nameof(TotalProgress));
            UpdateProgress();
        }

        private void JobOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Progress changes trigger a recomputation.
            // SeuratUploadJobViewModel.UpdateProperties raises Progress on every update, so status
            // changes arriving through it are picked up as well.
            if (e.PropertyName == nameof(ISeuratUploadJob.Progress))
            {
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            // Works on a snapshot of the list.
            var uploads = this.Uploads.ToArray();
            int sumProgress = 0;
            int count = 0;
            foreach (var upload in uploads.Where(w => w.Status.IsActiveStatus()))
            {
                ++count;
                sumProgress += upload.Progress;
            }

            this.Progress = sumProgress;
            // For example, active jobs at 40 and 70 plus a completed job give Progress 110 of
            // TotalProgress 200. With no active jobs the result is 0 of 100.
            this.TotalProgress = 100 * Math.Max(1, count);
        }
    }
}
