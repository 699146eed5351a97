/*
 * A process-wide flag that the layout manager's completion callback sets and nothing shown here
 * resets. Document view models read it before raising visibility changes.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    /// <summary>
    /// Holds global information if the avalon layout has completed loading.
    /// If not, view model code can not assume that the avalon is up and running already.
    /// This may happen at program startup, and has to be checked then.
    /// </summary>
    public static class AvalonLayout
    {
        /// <summary>
        /// Volatile so a value written on one thread is seen by readers on other threads without
        /// locking.
        /// </summary>
        private static volatile bool _isLoaded;

        public static bool IsLoaded => _isLoaded;

        public static void AvalonLayoutManagerOnCompleted()
        {
            _isLoaded = true;
        }
    }
}
