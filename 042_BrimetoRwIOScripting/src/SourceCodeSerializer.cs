using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace Brimeto.Rw.IO.Scripting
{
	public static class SourceCodeSerializer
	{
		private static readonly byte[] Key = new byte[32] /* KEY_PLACEHOLDER */;
		private static readonly byte[] InitVector = new byte[16] /* IV_PLACEHOLDER */;

		/// <summary>
		/// Encrypt the given string and return the encrypted data
		/// as a base64 encoded string.
		/// </summary>
		/// <param name="sourceCode">String to be encrypted</param>
		/// <returns>base64 encoded encrypted data.</returns>
		public static string Encrypt(string sourceCode)
		{
			if (sourceCode == null || sourceCode.Length <= 0)
				throw new ArgumentNullException("sourceCode");

			using (Aes aes = Aes.Create())
			{
				if (aes == null)
				{
					throw new CryptographicException("Failed to create AES");
				}

				aes.Key = Key;
				aes.IV = InitVector;

				using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
				using (MemoryStream msEncrypt = new MemoryStream())
				using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						swEncrypt.Write(sourceCode);
					}

					return Convert.ToBase64String(msEncrypt.ToArray(), Base64FormattingOptions.InsertLineBreaks);
				}
			}
		}

		/// <summary>
		/// Read a base64 encoded encrypted string from the given
		/// stream and return the decrypted string.
		/// </summary>
		/// <param name="reader">Stream of base64-encoded encrypted data</param>
		/// <param name="code">Destination for the decrypted data</param>
		public static void Decrypt(TextReader reader, StringBuilder code)
		{
			if (reader == null) throw new ArgumentNullException();
			if (code == null) throw new ArgumentNullException();

			byte[] cipherText = Convert.FromBase64String(reader.ReadToEnd());
			using (Aes aes = Aes.Create())
			{
				if (aes == null)
				{
					throw new CryptographicException("Failed to create AES");
				}

				aes.Key = Key;
				aes.IV = InitVector;

				using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				using (StreamReader srDecrypt = new StreamReader(csDecrypt))
				{
					char[] buffer = new char[256];
					int count;
					while ((count = srDecrypt.Read(buffer, 0, buffer.Length)) > 0)
					{
						code.Append(buffer, 0, count);
					}
				}
			}
		}
	}
}
