/*
 * Pauses cloud loading in the native library for the lifetime of an instance: the constructor
 * sends PauseOn and disposal sends PauseOff.
 */
using System;

namespace Brimeto.Sde
{
    /// <summary>
    /// Usage :
    ///
    /// using (new SdeLoadingManagerPause())
    /// {
    ///     //here all cloud load are paused
    /// }
    /// </summary>
    public class SdeLoadingManagerPause : IDisposable
    {
        private bool _disposed;

        public SdeLoadingManagerPause()
        {
            Library.Execute("PauseOn", "");
        }

        ~SdeLoadingManagerPause()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        private void DoDispose()
        {
            // The flag sends PauseOff at most once, whether Dispose runs once, runs twice, or the
            // finalizer catches an undisposed instance.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Library.Execute("PauseOff", "true");
        }
    }
}
