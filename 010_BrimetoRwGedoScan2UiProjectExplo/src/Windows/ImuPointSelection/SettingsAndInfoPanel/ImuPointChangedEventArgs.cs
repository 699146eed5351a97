/*
 * Event data carrying the id of an IMU point. The constructor does not check the id, so it may be
 * null.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel
{
   public class ImuPointChangedEventArgs : EventArgs
   {
      public ImuPointChangedEventArgs(string pointId)
      {
         this.PointId = pointId;
      }

      public string PointId { get; }
   }
}
