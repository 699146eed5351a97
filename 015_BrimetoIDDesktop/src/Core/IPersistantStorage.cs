/*
 * Identity core (Brimeto.ID): a string key/value store that keeps tokens between runs.
 */
namespace Brimeto.ID
{
    public interface IPersistantStorage
    {
        void SetItem(string key, string value);

        /// <summary>
        /// Returns null for an absent key.
        /// </summary>
        string GetItem(string key);

        void RemoveItem(string key);
    }
}
