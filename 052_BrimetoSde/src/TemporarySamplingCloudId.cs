/*
 * Creates a sampled copy of a cloud with progress and cancellation, registers it in a database,
 * and removes that id again when disposed or finalized. Create returns null when cancellation was
 * requested during sampling, so callers must check the result.
 */
using System;
using System.Threading;

namespace Brimeto.Sde
{
    public sealed class TemporarySamplingCloudId : IDisposable
    {
        public static TemporarySamplingCloudId Create(Database db, Cloud src, SpatialSamplingParameters parameters,
                                                      IProgress<int> progressCallback,
                                                      CancellationToken ct)
        {
            var progressionDelegate = new SdeProgressCallback(progressCallback, ct);

            // The local Cloud is disposed at the end of Create; only the CloudId returned by
            // AddCloudId outlives it.
            using var sampledCloud = new Cloud(src, parameters, progressionDelegate.SdeProgressionDelegate, IntPtr.Zero);
            if (ct.IsCancellationRequested)
                return null;

            return new TemporarySamplingCloudId(db.AddCloudId(sampledCloud));
        }

        private TemporarySamplingCloudId(CloudId sampledCloud)
        {
            SampledCloud = sampledCloud ?? throw new ArgumentNullException(nameof(sampledCloud));
        }

        public CloudId SampledCloud { get; }

        public void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }

        ~TemporarySamplingCloudId()
        {
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources()
        {
            // Removal goes through the static Database.RemoveId, not the db passed to Create.
            Database.RemoveId(SampledCloud);
        }
    }
}
