/*
 * Tree node state of header, selection, expansion and visibility, with change notification so a
 * bound tree can follow it.
 */
using System.ComponentModel;
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.ViewModels
{
  public interface ITreeViewItemViewModel : INotifyPropertyChanged
  {
    string Header { get; set; }

    bool CanBeSelected { get; }
    bool IsSelected { get; set; }
    bool IsExpanded { get; set; }
    Visibility Visibility { get; set; }
  }
}
