/*
 * Keeps string key/value pairs in one file that is encrypted for the current Windows user. Every
 * operation loads and decrypts the whole file into a dictionary under a lock. SetItem and
 * RemoveItem then write the whole dictionary back. A file that is missing, unreadable, cannot be
 * decrypted or is malformed counts as empty, and I/O errors during writing are swallowed.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.ID;
using Path = System.IO.Path;

namespace Brimeto.Rw.GedoScan2.Cloud.Auth.Internal;


/// <summary>
/// Persists data (tokens) in the local filesystem.
/// Data is serialized as JSON and encrypted using Microsoft's DPAPI for the current user.
/// The pepper is a modifier to further complicate decrypting. It is not a secret, rather it is a mechanism to hamper automatic decryption.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class CustomStorage : IPersistantStorage
{
    /// <summary>
    /// Serializes read-modify-write cycles within this instance only. Other instances or processes
    /// using the same file are not coordinated.
    /// </summary>
    private readonly object _lock = new();
    private readonly string _filename = Path.Combine
    (
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Contoso",
        "49E57C67-7C82-4A75-A942-D13AD9A1F67F.dat"
    );

    public void SetItem(string key, string value)
    {
        lock (_lock)
        {
            var store = SafeDeserializeOrCreate();

            // Replaces any existing value. If the file could not be read, this write replaces its
            // previous contents with just this key.
            store[key] = value;

            Serialize(store);
        }
    }

    public string? GetItem(string key)
    {
        lock (_lock)
        {
            var store = SafeDeserializeOrCreate();
            // An absent key yields null.
            return store.GetValueOrDefault(key);
        }
    }

    public void RemoveItem(string key)
    {
        lock (_lock)
        {
            var store = SafeDeserializeOrCreate();

            // The file is rewritten only when a key was actually removed.
            if (store.Remove(key))
            {
                Serialize(store);
            }
        }
    }

	private Dictionary<string, string> SafeDeserializeOrCreate()
	{
		try
		{
			var filename = _filename;
            if (!File.Exists(filename))
            {
                return [];
			}
			var bytes = File.ReadAllBytes(filename);
			// Decryption needs the same Pepper and the same Windows user. Otherwise it throws, and
			// the store reads as empty.
			var unprotected = ProtectedData.Unprotect(bytes, Pepper, Scope);
			return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(unprotected) ?? [];
		}
		catch
		{
			return [];
		}
	}

	private void Serialize(Dictionary<string, string> store)
	{
		try
		{
			// Serialize to byte[], then protect (DPAPI), then write file
			using var ms = new MemoryStream();
			System.Text.Json.JsonSerializer.Serialize(ms, store);
			var jsonBytes = ms.ToArray();
			var protectedBytes = ProtectedData.Protect(jsonBytes, Pepper, Scope);
			Directory.CreateDirectory(Path.GetDirectoryName(_filename)!);
			// FileMode.Create truncates any existing file, and FileShare.None blocks other access
			// while writing.
			using var fs = new FileStream(_filename, FileMode.Create, FileAccess.Write, FileShare.None);
			fs.Write(protectedBytes);
		}
		catch
		{
		}
	}


	/// <summary>
	/// Used to _hamper_ the decryption of data. We do not want to be too specific, because then we cannot load data.
	/// Contrariwise, the pepper should guard against just anyone being able to read the encrypted data.
	/// </summary>
	static readonly byte[] Pepper = [0x00, 0x00, 0x00, 0x00, 0x00];
    /// <summary>
    /// Encrypted data is tied to the current user account, so other accounts cannot decrypt the
    /// file.
    /// </summary>
    const DataProtectionScope Scope = DataProtectionScope.CurrentUser;

}
