/*
 * Supplies designer-time data: a composition of three default wagons of the Jacobs types, each
 * built from the wagon before it.
 */
using System;
using Brimeto.Rw.Wpf.Core.Windows.WagonEditor;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonCompositionEditor
{
    public class DesignWagonCompositionEditorViewModel : WagonCompositionEditorViewModel
    {
        public DesignWagonCompositionEditorViewModel()
            : base("Swiss Jacobs Combo", Array.Empty<string>(), WagJaF, WagJaB, WagJaR)
        {
        }

        /// <summary>
        /// Static fields initialize in textual order, so each predecessor field passed to
        /// GetDefaultWagon is already assigned. They are all set before the constructor's base call
        /// reads them. Moving a field above its predecessor would pass null instead.
        /// </summary>
        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagPull = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.PullOnly, null);

        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagStd = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.Standard, WagPull);

        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagPush = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.PushOnly, WagStd);

        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagJaF = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.JacobsFront, null);

        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagJaB = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.JacobsBoth, WagJaF);

        internal static Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon WagJaR = WagonBaseTypeExtensions.GetDefaultWagon(WagonBaseType.JacobsRear, WagJaB);
    }
}
