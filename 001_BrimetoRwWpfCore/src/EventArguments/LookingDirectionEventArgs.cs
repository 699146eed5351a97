/*
 * Carries a Vector3D looking direction as event data; it is set once in the constructor and is
 * read-only afterwards.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core.EventArguments
{
    public class LookingDirectionEventArgs: EventArgs
    {
        public LookingDirectionEventArgs(Vector3D lookingDirection)
        {
            LookingDirection = lookingDirection;
        }

        public Vector3D LookingDirection { get; }
    }
}
