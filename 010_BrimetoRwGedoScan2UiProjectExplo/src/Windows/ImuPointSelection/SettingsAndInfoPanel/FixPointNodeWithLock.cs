/*
 * Wraps a fix point file node with two flags that decide whether the file can be selected.
 * LockMode turns checking on, and Locked marks the file as not holding all current points. Each
 * setter also raises IsAvailable, so bound combo box items enable or disable straight away.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel
{
   public class FixPointNodeWithLock : ViewModelBase
   {
      private bool _lockMode;

      private bool _locked;

      public FixPointNodeWithLock(FixPointsNodeViewModel fixPointNode)
      {
         FixPointNode = fixPointNode;

         Locked = false;
         LockMode = false;
      }

      public FixPointsNodeViewModel FixPointNode { get; }

      public bool LockMode
      {
         get => _lockMode;
         set
         {
            if (_lockMode != value)
            {
               _lockMode = value;
               OnPropertyChanged(nameof(LockMode));
               OnPropertyChanged(nameof(IsAvailable));
            }
         }
      }

      public bool Locked
      {
         get => _locked;
         set
         {
            if (_locked != value)
            {
               _locked = value;
               OnPropertyChanged(nameof(Locked));
               OnPropertyChanged(nameof(IsAvailable));
            }
         }
      }
      /// <summary>
      /// A file is unavailable only when both flags are set. For example, Locked true with LockMode
      /// false still allows selection.
      /// </summary>
      public bool IsAvailable => !Locked || !LockMode;
   }
}
