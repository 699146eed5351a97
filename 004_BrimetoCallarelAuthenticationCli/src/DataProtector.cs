/*
 * Encrypts and decrypts strings with Windows data protection at machine scope and carries the
 * ciphertext as Base64 text. The first 16 characters of the application key are used as extra
 * entropy, so Unprotect only succeeds with a key that starts the same way.
 */
using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;
public class DataProtector : IProtectData
{
    private readonly byte[] _entropy;
    
    public DataProtector(string applicationKey)
    {
        // Substring throws ArgumentOutOfRangeException for keys shorter than 16 characters;
        // anything after the sixteenth character is ignored.
        _entropy = Encoding.UTF8.GetBytes(applicationKey.Substring(0, 16));
    }

    [SupportedOSPlatform("windows")]
    public string Protect(string data) 
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        return Convert.ToBase64String(
            ProtectedData.Protect(Encoding.UTF8.GetBytes(data),
                _entropy,
                DataProtectionScope.LocalMachine));
    }

    [SupportedOSPlatform("windows")]
    public string Unprotect(string data) {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        byte[] utf8EncodedString = ProtectedData.Unprotect(
            Convert.FromBase64String(data),
            _entropy,
            DataProtectionScope.LocalMachine);

        return Encoding.UTF8.GetString(utf8EncodedString);
    }
}
