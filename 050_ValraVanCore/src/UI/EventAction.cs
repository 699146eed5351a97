/*
 * Three actions an event can carry: save, close or cancel.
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
    }
}
