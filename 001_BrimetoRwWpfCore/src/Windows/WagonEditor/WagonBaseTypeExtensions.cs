/*
 * Ties the wagon base types of the editor to the wagon model: the template wagon of each type, the
 * base type of a given wagon, and how each end of a type is edited. A Jacobs front end is a bogie
 * of the wagon itself at offset 0 (so the model sees it as shared); a Jacobs rear end has no bogie
 * of its own and reuses the shared front bogie of the previous wagon. A pull-only wagon has no
 * front bogie, a push-only wagon no rear bogie.
 */
using System;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
    public static class WagonBaseTypeExtensions
    {
        /// <summary>
        /// Template wagon of the given type after previous (null for the first wagon). A Jacobs rear
        /// end takes the previous wagon's shared front bogie, or a new one when there is none.
        /// </summary>
        public static Wagon GetDefaultWagon(this WagonBaseType type, Wagon previous)
        {
            var sharedRear = previous != null && previous.FrontIsSharedJacobsBogie ? previous.FrontBogie : new Bogie(1.35, 1.35);
            switch (type)
            {
                case WagonBaseType.Standard:
                    return new Wagon(26.4, new Bogie(1.25, 1.25), 4.6, new Bogie(1.25, 1.25), 4.6);
                case WagonBaseType.JacobsFront:
                    return new Wagon(18.5, new Bogie(1.35, 1.35), 3.0, new Bogie(1.35, 1.35), 0.0);
                case WagonBaseType.JacobsRear:
                    return new Wagon(18.5, sharedRear, 0.0, new Bogie(1.35, 1.35), 3.0);
                case WagonBaseType.JacobsBoth:
                    return new Wagon(18.5, sharedRear, 0.0, new Bogie(1.35, 1.35), 0.0);
                case WagonBaseType.PullOnly:
                    return new Wagon(7.0, new Bogie(0.9, 0.9), 1.2, null, 0.0);
                case WagonBaseType.PushOnly:
                    return new Wagon(7.0, null, 0.0, new Bogie(0.9, 0.9), 1.2);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static WagonBaseType GetBaseType(this Wagon wagon)
        {
            if (wagon.IsPullOnly)
                return WagonBaseType.PullOnly;
            if (wagon.IsPushOnly)
                return WagonBaseType.PushOnly;
            if (wagon.RearIsSharedJacobsBogie)
                return wagon.FrontIsSharedJacobsBogie ? WagonBaseType.JacobsBoth : WagonBaseType.JacobsRear;
            return wagon.FrontIsSharedJacobsBogie ? WagonBaseType.JacobsFront : WagonBaseType.Standard;
        }

        /// <summary>
        /// JacobsBogie: no bogie of its own at the rear (the shared one of the previous wagon, or
        /// none for a push-only wagon).
        /// </summary>
        public static WagonEditorBogieType GetRearBogieType(this WagonBaseType type)
        {
            switch (type)
            {
                case WagonBaseType.JacobsRear:
                case WagonBaseType.JacobsBoth:
                case WagonBaseType.PushOnly:
                    return WagonEditorBogieType.JacobsBogie;
                default:
                    return WagonEditorBogieType.Standard;
            }
        }

        /// <summary>
        /// None: a bogie of its own at the very front (offset 0), shared with the next wagon;
        /// JacobsBogie: no front bogie (pull-only).
        /// </summary>
        public static WagonEditorBogieType GetFrontBogieType(this WagonBaseType type)
        {
            switch (type)
            {
                case WagonBaseType.JacobsFront:
                case WagonBaseType.JacobsBoth:
                    return WagonEditorBogieType.None;
                case WagonBaseType.PullOnly:
                    return WagonEditorBogieType.JacobsBogie;
                default:
                    return WagonEditorBogieType.Standard;
            }
        }
    }
}
