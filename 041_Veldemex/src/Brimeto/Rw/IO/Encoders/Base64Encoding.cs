/*
 * Converts between text or file contents and Base64 strings, always treating text as UTF-8. The
 * string methods swallow errors and return empty text. The file methods let most I/O and format
 * exceptions propagate.
 */
using System;
using System.IO;
using System.Text;

namespace Brimeto.Rw.IO.Encoders
{
	/// <summary>
	/// Helper class for Base64 en- and decoding
	/// </summary>
	public static class Base64Encoding
	{
		/// <summary>
		/// Generates UTF-8 e-mail format MIME compliant Base64 encoding of string
		/// </summary>
		/// <param name="plainText">the text to be converted</param>
		/// <returns>base64 converted string</returns>
		public static string Base64Encode(string plainText)
		{
			try
			{
				// A null plainText makes GetBytes throw, and the catch returns an empty string.
				return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
			}
			catch 
			{
                // ignored
			}
			return "";
		}
	  
		/// <summary>
		/// Decodes base64 encoded string created using UTF-8 encoding
		/// </summary>
		/// <param name="base64EncodedData">base64 converted text</param>
		/// <returns>decoded string or empty string, if error</returns>
		public static string Base64Decode(string base64EncodedData)
		{
			try
			{
				// Malformed Base64 throws FormatException, which becomes an empty string; invalid
				// UTF-8 sequences are replaced rather than rejected.
				byte[] utf8Bytes = System.Convert.FromBase64String(base64EncodedData);
				return Encoding.UTF8.GetString(utf8Bytes, 0, utf8Bytes.Length);
			}
			catch 
			{
                // ignored
			}
			return "";
		}

		/// <summary>
		/// Encodes string base64 encoded ( e-mail format MIME compliant)
		/// </summary>
		/// <param name="filename"></param>
		/// <returns>converted binary string in base64</returns>
		public static string EncodeFile2Base64String(string filename)
		{
			// A missing file yields an empty string rather than an exception; open and read errors
			// still propagate.
			if (!File.Exists(filename))
			{
				return string.Empty;
			}

			using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// read bytes to stream 
				var imageBytes = new byte[stream.Length];
				// Read may return fewer bytes than asked for, so the loop keeps filling the
				// buffer, which is sized from the length at open time. A zero-byte read before the
				// buffer is full means the file shrank, and EndOfStreamException is thrown.
				int streamLen = stream.Read(imageBytes, 0, imageBytes.Length);
				while (streamLen < imageBytes.Length)
				{
					int newByte = stream.Read(imageBytes, streamLen, imageBytes.Length - streamLen);
					if (newByte <= 0)
					{
						throw new EndOfStreamException();
					}
					streamLen += newByte;
				}
				return System.Convert.ToBase64String(imageBytes);
			}
		}

		/// <summary>
		/// Decodes an base64-string into a binary file
		/// </summary>
		/// <param name="data">Base64-encoded string</param>
		/// <param name="filename">filename to store file</param>
		/// <returns>succeded: true/false</returns>
		public static bool DecodeBase64String2File(string data, string filename)
		{
			bool toBeReturned = false;
			// Returns false only when data or filename is empty. Malformed data makes
			// FromBase64String throw FormatException after any missing folder has already been
			// created.
			if (!String.IsNullOrEmpty(data) && !String.IsNullOrEmpty(filename))
			{
				// do some directory work
				string dirname = Path.GetDirectoryName(filename);
				if (!String.IsNullOrEmpty(dirname) && !Directory.Exists(dirname))
				{
					Directory.CreateDirectory(dirname);
				}

				// and convert now
				byte[] imageBytes = System.Convert.FromBase64String(data);
				// FileMode.Create overwrites an existing file, and FileShare.None blocks other
				// openers until Close.
				using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					stream.Write(imageBytes, 0, imageBytes.Length);
					stream.Close();
				}
				toBeReturned = true;
			}
			return toBeReturned;
		}
	} // class
} // ns
