/*
 * A 2D profile group that adds entries from a file, station, track and date, flags the standard
 * group, and selects or renames its nodes.
 */
using System;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

public interface IProfile2DGroup
{
    string Header { get; }

    bool IsStandardGroup { get; }

    void CreateProfileEntry(string filePath, Station station, string track, DateTime measurementDate);

    void SelectAllNodes();

    ICommand ShowRenameDialogCommand { get; }
}
