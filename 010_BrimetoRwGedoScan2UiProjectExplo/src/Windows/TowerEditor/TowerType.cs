/*
 * The tower a scanner is mounted on in the tower editor: the standard or high tower, or custom offsets.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;

public enum TowerType
{
    Standard,
    High,
    Custom,
}
