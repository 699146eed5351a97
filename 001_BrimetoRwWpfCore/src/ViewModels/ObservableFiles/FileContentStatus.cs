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
    Failed,

    /// <summary>
    /// File content is loaded; the same as <see cref="FinishedLoading"/>.
    /// </summary>
    Loaded = FinishedLoading,

    /// <summary>
    /// File content is shown as usual; the same as <see cref="FinishedLoading"/>.
    /// </summary>
    Regular = FinishedLoading,

    /// <summary>
    /// File content is not known yet; the same as <see cref="Loading"/>.
    /// </summary>
    Unknown = Loading,

    /// <summary>
    /// The file is missing.
    /// </summary>
    Missing = 3,

    /// <summary>
    /// The file is there and its content can be read.
    /// </summary>
    Available,

    /// <summary>
    /// The file exists.
    /// </summary>
    FileExists
  }
}
