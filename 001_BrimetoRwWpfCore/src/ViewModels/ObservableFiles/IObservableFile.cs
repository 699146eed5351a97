/*
 * A file on disk that is told about changes from outside: OnUpdate when its content changes and
 * OnRename with the new name and full path.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
  public interface IObservableFile : IDisposable
  {
    /// <summary>
    /// File name without the extension.
    /// </summary>
    string FileName { get; }

    /// <summary>
    /// The full path of the file.
    /// </summary>
    string FullPath { get; }


    /// <summary>
    /// This is called when the file is updated.
    /// </summary>
    void OnUpdate();


    void OnRename(string newFileName, string newFullPath);
  }
}
