/*
 * Carries the profile groups after a folder change. A null array is replaced by an empty one, so
 * subscribers can always iterate.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

public sealed class ProfileGroupsCollectionChangedEventArgs
{
    public ProfileGroupsCollectionChangedEventArgs(IProfile2DGroup[] profileGroups)
    {
        ProfileGroups = profileGroups ?? Array.Empty<IProfile2DGroup>();
    }

    public IProfile2DGroup[] ProfileGroups { get; }
}
