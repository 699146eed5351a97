/*
 * Actions an event can carry: save, close, cancel, or take over edited parameters.
 */
namespace ValraVan.Core.UI
{
    public enum EventAction
    {
        /// <summary>The save.</summary>
        Save,

        /// <summary>The close.</summary>
        Close,

        /// <summary>The cancel.</summary>
        Cancel,

        /// <summary>Edited parameters to be taken over (the WinLUE editor and export dialog).</summary>
        ApplyNewParameters,

        /// <summary>Same as ApplyNewParameters.</summary>
        Apply = ApplyNewParameters,
    }
}
