/*
 * Gives the point-search base view model the names of the IMU service's input reference points.
 * The names are loaded once, when the constructor calls RefreshFixPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.DynamicPointSearchBase;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;

public class DynamicPointSearchViewModel : DynamicPointSearchViewModelBase
{
   private readonly ImuService _imuService;

   internal DynamicPointSearchViewModel(ImuService imuService)
   {
      this._imuService = imuService ?? throw new ArgumentNullException(nameof(imuService));

      this.RefreshFixPoints();
   }

   protected override List<string> GetFixPoints()
   {
      // Returns null when no input reference point list is loaded. A loaded list with no points
      // gives an empty list instead.
      var referencePointList = _imuService?.InputReferencePointList?.ReferencePoints;

      if (referencePointList == null)
      {
         return null;
      }

      // The keys are copied into a new list, so the result does not share the dictionary's key
      // collection.
      var result = new List<string>(referencePointList.Count);
      result.AddRange(referencePointList.Keys);

      return result;
   }
}
