/*
 * Lists whether one profile, several profiles or several custom profiles are created.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;

public enum ProfileCreationMode
{
    SingleProfile,
    MultipleProfiles,
    MultipleCustomProfiles,
}
