/*
 * Design-time view model that feeds the track selection dialog three fixed placeholder tracks, so
 * the list has content in the designer without a loaded project.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.TrackSelector {
    public sealed class DesignTrackSelectionViewModel : TrackSelectionViewModel {
        /// <summary>
        /// Each demo track has a display name but no spline, so anything that reads Track gets
        /// null.
        /// </summary>
        internal static readonly ITrack[] DemoTracks = {
            new DesignerTrack("foo", null),
            new DesignerTrack("bar", null),
            new DesignerTrack("baz", null)
        };

        public DesignTrackSelectionViewModel() : base(DemoTracks) { }

        private class DesignerTrack : ITrack {
            public DesignerTrack(string name, BSplineTrack track) {
                Name = name;
                Track = track;
            }

            public FileContentStatus FileContentStatus => FileContentStatus.Loaded;

            /// <summary>
            /// All lock methods throw NotSupportedException, so any code that tries to lock a demo
            /// track's content fails at once.
            /// </summary>
            public IDisposable AquireContentLock() {
                throw new NotSupportedException();
            }

            public Task<IDisposable> AquireContentLockAsync() {
                throw new NotSupportedException();
            }

            public Task<IDisposable> AquireContentLockAsync(CancellationToken ct) {
                throw new NotSupportedException();
            }

            public Task<IDisposable> AquireContentLockAsync(int millisecondsTimeout, CancellationToken ct) {
                throw new NotSupportedException();
            }

            public string Name { get; }
            public BSplineTrack Track { get; }
        }
    }
}
