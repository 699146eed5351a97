/*
 * AES helpers that turn text into Base64 ciphertext and back using a caller-supplied key and IV.
 * Decrypt reverses Encrypt only when given the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Brimeto.Callarel.DesktopApps.Core;

public static class DesktopEncryption
    {
        public static string Encrypt(string plainText, byte[] Key, byte[] IV)
        {
            using (var aesAlg = Aes.Create())
            {
                // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or these setters throw.
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }

                    // This is read only after the writer and CryptoStream are disposed, because
                    // disposing writes the final padded block. Two characters of text become one
                    // 16-byte block, which is 24 Base64 characters.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, byte[] Key, byte[] IV)
        {
            // Input that is not valid Base64 throws FormatException here, before any decryption.
            var fullCipher = Convert.FromBase64String(cipherText);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(fullCipher))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }
    }
