using System;
using System.Security.Cryptography;
using System.Text;

namespace Veldemex.Hash
{
	/// <summary>
	/// a class to make some hash operations
	/// </summary>
	public static class Hasher
	{
		/// <summary>
		///     generate a hash from the given string and a possible extra string
		/// </summary>
		/// <param name="input">the string to hash</param>
		/// <param name="extra">this extra string is going to be added in front of the string</param>
		/// <returns>a calculated hash</returns>
		public static string GenerateHash(string input, string extra)
		{
			var md5 = new MD5CryptoServiceProvider();
			var bytes = Encoding.UTF8.GetBytes(extra + input);
			return Convert.ToBase64String(md5.ComputeHash(bytes));
		}

		/// <summary>
		///     generate a hash from the given string and check
		/// </summary>
		/// <param name="input">the string to generate the hash from it</param>
		/// <param name="hash">a given hash to check</param>
		/// <param name="extra">this extra string is going to be added in front of the imput</param>
		/// <returns><c>true</c> when the generated hash and given one are equal</returns>
		/// only need for the basic file security
		public static bool CheckHash(string input, string hash, string extra)
		{
			return GenerateHash(input, extra).Equals(hash);
		}

		/// <summary>
		///     generate a short hash from the given string with a extra string
		/// </summary>
		/// <param name="input">the string to hash</param>
		/// <param name="extra">this extra string is going to be added in front of the string</param>
		/// <param name="length">the resulting length</param>
		/// <returns>a calculated hash</returns>
		public static string GenerateHashShort(string input, string extra, int length)
		{
			return GenerateHash(input, extra).Substring(0, length);
		}

		/// <summary>
		///     generate a short hash from the given string and check
		/// </summary>
		/// <param name="input">the string to generate the hash from it</param>
		/// <param name="hash">a given hash to check</param>
		/// <param name="extra">this extra string is going to be added in front of the string</param>
		/// <param name="length">the resulting length for the hash</param>
		/// <returns><c>true</c> when the generated hash and given one are equal</returns>
		public static bool CheckHashShort(string input, string hash, string extra, int length)
		{
			return GenerateHashShort(input, extra, length).Equals(hash);
		}

		/// <summary>
		///     some simple calculations to generate some numbers
		/// </summary>
		public static string ConvertToNumberSimple(string value)
		{
			if (value.Length <= 0)
				return "";
			var hash = "";
			for (int i = value.Length, k = 0; k < i; k++)
			{
				int character = Convert.ToChar(value[k]);
				var number = character.ToString();
				hash += number.Substring(number.Length - 1);
			}

			return hash;
		}
	}
}
