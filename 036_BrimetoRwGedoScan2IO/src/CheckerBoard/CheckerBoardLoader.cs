/*
 * Persists a project's stored point graphics as one indented JSON dictionary in a fixed file
 * inside a given directory. StoreCheckerBoards writes the whole dictionary and replaces any
 * earlier file. LoadCheckerBoards reads the file back, and ClearCheckerBoards deletes it. The
 * three methods share only the file name, so each must get the same directory.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Brimeto.Rw.GedoScan2.IO.CheckerBoard;

/// <summary>
/// Provides methods to load and store <see cref="StoredPointGraphics"/> for the CheckerBoard Plugin.
/// </summary>
public static class CheckerBoardLoader
{
    /// <summary>
    /// Fixed name of the file inside the project directory; its content is JSON despite the .js
    /// extension.
    /// </summary>
    private const string FileName = "storedCheckerBoards.js";

    /// <summary>
    /// Retrieves <see cref="StoredPointGraphics"/>
    /// from a pre-existing "storedCheckerBoards.js"
    /// file in the given directory.
    /// </summary>
    /// <param name="targetPath">Path to the project via <see cref="Path"/></param>
    /// <returns>The <see cref="StoredPointGraphics"/> as dictionary</returns>
    public static Dictionary<string, StoredPointGraphics> LoadCheckerBoards(string targetPath)
    {
        // A missing file is not an error: the method returns a new empty dictionary, so callers
        // can add entries without a null check.
        targetPath = Path.Combine(targetPath, FileName);
        if (!File.Exists(targetPath))
        {
            return [];
        }

        using StreamReader file = new(targetPath);
        using JsonReader reader = new JsonTextReader(file);
        JsonSerializer serializer = new();
        // Each value is rebuilt through StoredPointGraphics' [JsonConstructor] overload, and the
        // keys come back exactly as StoreCheckerBoards wrote them.
        return serializer.Deserialize<Dictionary<string, StoredPointGraphics>>(reader);
    }

    /// <summary>
    /// Writes <paramref name="checkerBoards"/> to a file called "storedCheckerBoards.js".
    /// </summary>
    /// <param name="targetPath">Path to the project via <see cref="Path"/></param>
    /// <param name="checkerBoards">The <see cref="StoredPointGraphics"/> as dictionary</param>
    public static void StoreCheckerBoards(string targetPath, Dictionary<string, StoredPointGraphics> checkerBoards)
    {
        // A null or empty path, or a null dictionary, skips writing silently and leaves any
        // existing file untouched.
        if (string.IsNullOrEmpty(targetPath) || checkerBoards is null)
        {
            return;
        }

        targetPath = Path.Combine(targetPath, FileName);

        // The directory is created when missing; if Path.GetDirectoryName yields no directory, the
        // method returns without writing.
        string directory = Path.GetDirectoryName(targetPath);
        if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
        {
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            Directory.CreateDirectory(directory);
        }
        
        // StreamWriter truncates an existing file, so the stored set is always fully replaced and
        // never merged.
        using var file = new StreamWriter(targetPath);
        using JsonWriter reader = new JsonTextWriter(file) { Formatting = Formatting.Indented };
        JsonSerializer serializer = new();
        serializer.Serialize(reader, checkerBoards);
    }

    /// <summary>
    /// Deletes the file "storedCheckerBoards.js" in a given directory.
    /// </summary>
    /// <param name="targetPath">Path to the project via <see cref="Path"/></param>
    public static void ClearCheckerBoards(string targetPath)
    {
        // Deleting is a no-op when the file does not exist, so the method can be called
        // repeatedly.
        string path = Path.Combine(targetPath, FileName);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
