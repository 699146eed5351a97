namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
  /// <summary>
  /// File content status.
  /// </summary>
  public enum FileContentStatus
  {
    /// <summary>
    /// File content is loading.
    /// </summary>
    Loading,

    /// <summary>
    /// File content has finished loading.
    /// </summary>
    FinishedLoading,

    /// <summary>
    /// File content loading has failed.
    /// </summary>
    Failed
  }
}
