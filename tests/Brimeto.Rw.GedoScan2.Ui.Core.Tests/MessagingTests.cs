/*
 * Checks the mediator and the message bus. Track requests go to the project explorer registered
 * last, and a PreviewScanDeleted listener can veto the deletion of one scan. Explorer is a stub
 * handler that returns its own empty track array and counts save requests. Scan is a minimal scan
 * with a new id for each instance.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Sde.Ext;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class MessagingTests
    {
        private sealed class Explorer : IRequestDataHandler<ITrack[]>, IRequestHandler<SaveNewTrackRequest, ITrack>, IRequestHandler<ReplaceTrackRequest, ITrack>
        {
            /// <summary>
            /// The array is compared by reference below, which shows which explorer answered.
            /// </summary>
            public readonly ITrack[] Tracks = new ITrack[0];
            public int Saved;

            public Task<ITrack[]> HandleRequestAsync() => Task.FromResult(Tracks);

            public Task<ITrack> HandleRequestAsync(SaveNewTrackRequest request)
            {
                Saved++;
                return Task.FromResult<ITrack>(null);
            }

            public Task<ITrack> HandleRequestAsync(ReplaceTrackRequest request) => Task.FromResult<ITrack>(null);
        }

        private sealed class Scan : IScan
        {
            public string Name => "scan 1";
            public int DeviceId => 1;
            public MeasurementMetadata MeasurementMetadata => null;
            public string Measurement => "m1";
            public Guid ScanId { get; } = Guid.NewGuid();
            public long PointCount => 0;
            public Rect3D Bounds => default;
        }

        [Fact]
        public async Task Track_requests_reach_the_project_explorer_registered_last()
        {
            var first = new Explorer();
            var second = new Explorer();
            Mediator.RegisterProjectExplorer(first, first, first);
            Mediator.RegisterProjectExplorer(second, second, second);

            // Registering the second explorer replaces the first as the target of track requests.
            Assert.Same(second.Tracks, await Mediator.GetTracksAsync());
            // A null request throws before it reaches the handler, so Saved stays 0.
            await Assert.ThrowsAsync<ArgumentNullException>(() => Mediator.SaveNewTrackAsync(null));
            Assert.Equal(0, second.Saved);
        }

        [Fact]
        public void A_listener_can_veto_the_deletion_of_a_scan()
        {
            var scan = new Scan();
            // With no listener, the raise returns true, and the deletion may go ahead.
            Assert.True(MessageBus.RaisePreviewScanDeleted(scan));

            // The veto applies only to this scan instance; any other scan passes.
            EventHandler<PreviewScanDeletedEventArgs> veto = (_, e) => e.Cancel = e.Scan == scan;
            MessageBus.PreviewScanDeleted += veto;
            try
            {
                Assert.False(MessageBus.RaisePreviewScanDeleted(scan));
                Assert.True(MessageBus.RaisePreviewScanDeleted(new Scan()));
            }
            finally
            {
                // MessageBus is static, so the handler is removed to keep it from reaching later
                // tests.
                MessageBus.PreviewScanDeleted -= veto;
            }
        }
    }
}
