/*
 * Tests WagonEditorViewModel: which wagon base types it offers after a given predecessor, how a
 * Jacobs bogie is shared with the wagon in front, and how an invalid value clears Wagon and sets
 * HasErrors. A static constructor makes sure the application settings are loaded before any editor
 * is built.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Wpf.Core.Windows.WagonEditor;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class WagonEditorTests
{
    static WagonEditorTests()
    {
        // the editors read the unit system from the application settings
        try
        {
            // Reading Default throws InvalidOperationException while no settings are loaded. In
            // that case a fresh temporary file is loaded; otherwise the settings already loaded
            // are kept.
            _ = WpfCoreSettings.Default;
        }
        catch (InvalidOperationException)
        {
            WpfCoreSettings.Load(Path.Combine(Path.GetTempPath(), "wpfcore-tests-" + Guid.NewGuid().ToString("N") + ".ini"));
        }
    }

    [Fact]
    public void EditorOffersOnlyTypesThatMayFollowAndSharesTheJacobsBogie()
    {
        var first = new WagonEditorViewModel();
        Assert.Equal(new[] { WagonBaseType.Standard, WagonBaseType.JacobsFront, WagonBaseType.PullOnly },
            first.AvailableWagonTypes.Select(t => t.Type));
        Assert.Equal(WagonBaseType.Standard, first.Wagon.GetBaseType());

        var front = WagonBaseType.JacobsFront.GetDefaultWagon(null);
        // After a JacobsFront wagon only the two Jacobs follow-on types are offered. The new
        // wagon's rear bogie must be the same object as the front wagon's FrontBogie.
        var next = new WagonEditorViewModel(front);
        Assert.Equal(new[] { WagonBaseType.JacobsRear, WagonBaseType.JacobsBoth }, next.AvailableWagonTypes.Select(t => t.Type));
        Assert.True(next.IsRearBogieSharedReference);
        Assert.Same(front.FrontBogie, next.Wagon.RearBogie);
        Assert.Equal(WagonBaseType.JacobsRear, next.Wagon.GetBaseType());
        Assert.False(next.HasErrors);

        // Index 1 is JacobsBoth in the list checked above.
        next.SelectedWagonType = next.AvailableWagonTypes[1];
        Assert.Equal(WagonBaseType.JacobsBoth, next.Wagon.GetBaseType());
    }

    [Fact]
    public void EditedWagonKeepsItsTypeAndValuesAndBadValuesAreErrors()
    {
        var pull = WagonBaseType.PullOnly.GetDefaultWagon(null);
        var std = WagonBaseType.Standard.GetDefaultWagon(pull);
        var vm = new WagonEditorViewModel(pull, std);
        // With a pull-only wagon in front, PullOnly is no longer offered, so the offered types
        // depend on the predecessor.
        Assert.Equal(new[] { WagonBaseType.Standard, WagonBaseType.JacobsFront }, vm.AvailableWagonTypes.Select(t => t.Type));
        Assert.Equal(std.Length, vm.Length);

        // A length of 0.5 is rejected: Wagon becomes null instead of holding a bad wagon, and
        // HasErrors turns true.
        vm.Length = 0.5;
        Assert.Null(vm.Wagon);
        Assert.True(vm.HasErrors);

        var push = WagonBaseType.PushOnly.GetDefaultWagon(std);
        // No editor can be built with a push-only wagon in front.
        Assert.Throws<InvalidOperationException>(() => new WagonEditorViewModel(push));
    }
}
