/*
 * Names the states of the collision computation; Ready is value 0, the default.
 */
namespace Brimeto.Rw.GedoScan2.Core;

public enum CollisionStatus
{
    Ready,

    Preparation,

    ComputeCollisions,

    ComputeDynamicWagon
}
