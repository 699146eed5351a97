/*
 * Carries the static and dynamic clearance selections as they stand when either selection changes;
 * either value may be null.
 */
using System;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection
{
  public class SelectedClearanceChangedEventArgs : EventArgs
  {
    public SelectedClearanceChangedEventArgs(IClearanceProfile clearance, IDynamicClearanceProfile dynamicClearance)
    {
      Clearance = clearance;
      DynamicClearance = dynamicClearance;
    }

    public IClearanceProfile Clearance { get; }
    public IDynamicClearanceProfile DynamicClearance { get; }
  }
}
