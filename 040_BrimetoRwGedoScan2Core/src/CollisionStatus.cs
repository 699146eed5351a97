/*
 * Names the states of the collision computation; Ready is value 0, the default.
 */
namespace Brimeto.Rw.GedoScan2.Core;

public enum CollisionStatus
{
    Ready,

    Preparation,

    ComputeCollisions,

    ComputeDynamicWagon,

    // other spellings used by callers: the tools are busy in every state but the first
    None = Ready,
    Idle = Ready,
    Completed = Ready,
    Waiting = Ready,
    Starting = Preparation,
    Processing = Preparation,
    Running = ComputeCollisions,
    Working = ComputeCollisions,
    LoadingDynamicClearance = ComputeDynamicWagon,
    Calculate = ComputeDynamicWagon
}
