/*
 * Computes MD5 digests of files, of file lists and of the six alignment files of a track, formats
 * digests as hex, and converts whole files to and from base64 text. The alignment hash is built
 * from the 16-byte digests of each file, written in a fixed order and then hashed again. A change
 * in any file, or in which slot is filled, therefore changes the result. Alignment2XmlNode uses
 * the base64 encoding when exporting, and XmlNode2Alignment uses the decoding when importing.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JalneLin.Common;

namespace JalneLin.IO;

public static class Utitlities
{
    /// <summary>
    /// Opens the file read-only with FileMode.Open, so a missing file throws instead of yielding a
    /// hash; the result is always 16 bytes.
    /// </summary>
    public static byte[] CreateFileHash(string filename)
    {
        using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        using FileStream inputStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
        md5.Initialize();
        return md5.ComputeHash(inputStream);
    }

    public static byte[] CreateFilesHash(IEnumerable<string> filenames)
    {
        using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        using MemoryStream memoryStream = new MemoryStream();
        md5.Initialize();
        // Digests are concatenated in enumeration order, so the order and any duplicates change
        // the result; an empty sequence hashes an empty stream.
        foreach (string filename in filenames)
        {
            byte[] value = CreateFileHash(filename);
            memoryStream.Write(value, 0, value.Length);
        }
        memoryStream.Position = 0L;
        return md5.ComputeHash(memoryStream);
    }

    /// <summary>
    /// Six fixed slots. Only string.Empty selects the substitute block; a null path is passed on to
    /// CreateFileHash.
    /// </summary>
    public static byte[] CreateAlignmentHash(string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, string precamberFile)
    {
        using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        using MemoryStream memoryStream = new MemoryStream();
        // Fixed 16-byte block written in place of an absent file's digest, so every slot keeps its
        // 16-byte width and position in the combined stream.
        byte[] absentFileDigest = new byte[16]
        {
            212, 29, 140, 217, 143, 0, 178, 4, 233, 128,
            9, 152, 236, 248, 66, 126
        };
        md5.Initialize();
        if (horAlignmentFile != string.Empty)
        {
            byte[] value = CreateFileHash(horAlignmentFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        if (horAlignmentKmFile != string.Empty)
        {
            byte[] value = CreateFileHash(horAlignmentKmFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        if (vertAlignmentFile != string.Empty)
        {
            byte[] value = CreateFileHash(vertAlignmentFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        if (cantAlignmentFile != string.Empty)
        {
            byte[] value = CreateFileHash(cantAlignmentFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        if (gaugeExtFile != string.Empty)
        {
            byte[] value = CreateFileHash(gaugeExtFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        if (precamberFile != string.Empty)
        {
            byte[] value = CreateFileHash(precamberFile);
            memoryStream.Write(value, 0, value.Length);
        }
        else
        {
            memoryStream.Write(absentFileDigest, 0, absentFileDigest.Length);
        }
        // Rewinds after writing; without it ComputeHash would start reading at the end and hash no
        // data.
        memoryStream.Position = 0L;
        return md5.ComputeHash(memoryStream);
    }

    /// <summary>
    /// Passes the Alignment's six file properties in the slot order the overload expects; changing
    /// the order changes every stored hash.
    /// </summary>
    public static byte[] CreateAlignmentHash(Alignment alignment)
    {
        return CreateAlignmentHash(alignment.HorAlignmentFile, alignment.HorAlignmentKmFile, alignment.VertAlignmentFile, alignment.CantAlignmentFile, alignment.GaugeExtensionFile, alignment.PrecamberFile);
    }

    /// <summary>
    /// Two uppercase hex digits per byte, so a 16-byte MD5 digest gives 32 characters.
    /// </summary>
    public static string CreateReadableFileHash(byte[] hash)
    {
        StringBuilder stringBuilder = new StringBuilder(2 * hash.Length);
        foreach (byte b in hash)
        {
            stringBuilder.Append($"{b:X2}");
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns an empty string when the file does not exist. The whole file is read into one array,
    /// which is why lengths above int.MaxValue are rejected.
    /// </summary>
    public static string EncodeFile2Base64String(string filename)
    {
        string result = "";
        if (File.Exists(filename))
        {
            using FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            if (fileStream.Length > int.MaxValue)
            {
                throw new System.ArgumentException("file too large");
            }
            byte[] bytes = new byte[fileStream.Length];
            int remaining = (int)fileStream.Length;
            int offset = 0;
            while (remaining > 0)
            {
                // Read may return fewer bytes than asked, so the loop advances the offset and
                // shrinks the remainder until everything is read. A zero-byte read before that
                // ends the loop with an exception.
                int bytesRead = fileStream.Read(bytes, offset, remaining);
                offset += bytesRead;
                remaining -= bytesRead;
                if (bytesRead <= 0)
                {
                    throw new EndOfStreamException("unexpected enf of stream");
                }
            }
            result = System.Convert.ToBase64String(bytes);
            fileStream.Close();
        }
        return result;
    }

    /// <summary>
    /// Does nothing and returns false when data or filename is null or empty. Otherwise it creates
    /// the parent directory if needed and overwrites any existing file.
    /// </summary>
    public static bool DecodeBase64String2File(string data, string filename)
    {
        bool result = false;
        if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(filename))
        {
            string directoryName = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            // Decoded before the file is opened, so invalid base64 throws without creating or
            // truncating the target file (the directory may already exist).
            byte[] bytes = System.Convert.FromBase64String(data);
            using FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
            fileStream.Write(bytes, 0, bytes.Length);
            fileStream.Close();
            result = true;
        }
        return result;
    }
}
