/*
 * Moves the map tile cache from a fixed folder under the common application data folder to
 * Appdata.MapTilesDirectory, but only if the old folder exists.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core.Commands;


namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class MoveMapTilesCommand : CommandBase
    {
        protected override void DoExecute(object parameter)
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            @"Brimeto\GedoScanOffice2\MapTiles");

            if (!Directory.Exists(directory))
            {
                return;
            }

            try
            {
                // Directory.Move throws when the target exists or lies on another volume. Such
                // failures are only logged, and the tiles stay where they were.
                Directory.Move(directory, Appdata.MapTilesDirectory);
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Failed to move MapTiles directory: " + e);
            }
        }
    }
}
