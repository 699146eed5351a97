namespace Brimeto.Rw.Wpf.Core.FileFormats
{
  /// <summary>
  /// File format definition.
  /// </summary>
  public interface IFileFormat
  {
    /// <summary>
    /// Display name of the file format.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// File extension used for the file format (without leading '.').
    /// </summary>
    public string FileExtension { get; }

    /// <summary>
    /// Filter used in dialogs.
    /// </summary>
    public string FileFilter { get; }
  }
}
