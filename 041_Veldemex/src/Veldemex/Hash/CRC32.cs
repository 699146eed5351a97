using System;
using System.Security.Cryptography;
using System.Text;

namespace Veldemex.Hash
{
	/// <summary>
	///     An implementation of a 32bit CRC that can be used with managed hash
	///     functionality.
	/// </summary>
	public class CRC32 : HashAlgorithm
	{
		/// <summary>
		///     The default polynomial to use
		/// </summary>
		/// <remarks>Numerical Recipes in C,p896</remarks>
		public const UInt32 DefaultPolynomial = 0xedb88320;

		/// <summary>
		///     The default seed value to use
		/// </summary>
		public const UInt32 DefaultSeed = 0xffffffff;

		/// <summary>
		///     Hash variable
		/// </summary>
		private UInt32 m_Hash;

		/// <summary>
		///     Table we build the CRC on
		/// </summary>
		private readonly UInt32[] m_Table;

		/// <summary>
		///     the used seed
		/// </summary>
		private readonly UInt32 m_Seed;

		/// <summary>
		///     Calculates the CRC32 hash of the given string
		/// </summary>
		/// <param name="s">string to get the CRC32</param>
		/// <returns></returns>
		public static string CRC32OfString(string s)
		{
			CRC32 c = new CRC32();
			return c.CalculateHash(s);
		}

		/// <summary>
		///     Default constructor
		/// </summary>
		public CRC32()
		{
			// Create the alogrithm with default polynomial and seed with default seed
			m_Table = InitializeTable(DefaultPolynomial);
			m_Seed = DefaultSeed;
			Initialize();
		}

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="polynomial">the given polynomial</param>
		/// <param name="seed">the seed to use</param>
		public CRC32(UInt32 polynomial, UInt32 seed)
		{
			// Create the algorithm with the given polynomial and seed
			m_Table = InitializeTable(polynomial);
			m_Seed = seed;
			Initialize();
		}

		/// <summary>
		///     Initializes an implementation of System.Security.Cryptography.CRC32.
		/// </summary>
		/// <exception cref="CryptographicException">
		///     If the hash
		///     algorithm could not be created.
		/// </exception>
		public override void Initialize()
		{
			// Initialize hash variable
			m_Hash = m_Seed;
		}

		/// <summary>
		///     Returns the computed hash value as an array of bytes.
		/// </summary>
		/// <returns>The computed hash code.</returns>
		protected override byte[] HashFinal()
		{
			var buffer = UInt32ToBigEndianBytes(~m_Hash);
			HashValue = buffer;
			return buffer;
		}

		/// <summary>
		///     Routes data written to the object into the hash algorithm for
		///     computing the hash.
		/// </summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <param name="start">The offset into the buffer where computing starts.</param>
		/// <param name="length">The number of bytes in the buffer to use in computing the hash.</param>
		/// <remarks>This declaration would be absent in a pure virtual parent class.</remarks>
		/// <exception cref="CryptographicException">Occurs when the object state is invalid.</exception>
		protected override void HashCore(byte[] buffer, int start, int length)
		{
			m_Hash = ~CalculateHash(m_Table, m_Hash, buffer, start, length);
		}

		/// <summary>
		///     Size of the hash in bits.
		/// </summary>
		public override int HashSize => 32;

		/// <summary>
		///     Computes the CRC32 of the given buffer
		/// </summary>
		/// <param name="polynomial">polynom to use</param>
		/// <param name="seed">seed to use</param>
		/// <param name="buffer">buffer to compute hash on</param>
		/// <returns>The CRC32 for the given arguments</returns>
		public static uint Compute(UInt32 polynomial, UInt32 seed, byte[] buffer)
		{
			return CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
		}

		/// <summary>
		///     Initializies the table according to the given polynom and prepares
		///     it for table-driven CRC calculation
		/// </summary>
		/// <param name="polynomial">polynom to use for initialization</param>
		/// <returns>uin32 array that represents the polynom</returns>
		private static UInt32[] InitializeTable(UInt32 polynomial)
		{
			UInt32[] createTable = new UInt32[256];
			for (int i = 0; i < 256; ++i)
			{
				UInt32 entry = (UInt32)i;
				for (int j = 0; j < 8; ++j)
				{
					if ((entry & 1) == 1)
						entry = (entry >> 1) ^ polynomial;
					else
						entry = entry >> 1;
				}

				createTable[i] = entry;
			}

			return createTable;
		}

		/// <summary>
		///     Computes the CRC32 of the specified bytes using the specified
		///     polynom and seed
		/// </summary>
		/// <param name="table">the inialized table with the polynom</param>
		/// <param name="seed">seed for the operation</param>
		/// <param name="buffer">buffer to compute hash on</param>
		/// <param name="start"></param>
		/// <param name="size"></param>
		/// <returns>The calculated CRC32 of the given data</returns>
		private static UInt32 CalculateHash(UInt32[] table, UInt32 seed, byte[] buffer, Int32 start, Int32 size)
		{
			uint crc = seed;
			for (int i = start; i < start + size; ++i)
			{
				crc = (uint)(table[(crc ^ buffer[i]) & 0xff] ^ (crc >> 8));
			}

			return ~crc;
		}


		/// <summary>
		///     Converts an unsigned 32bit value to a Big Endian byte array
		/// </summary>
		/// <param name="x">The specified unsigned 32bit value</param>
		/// <returns>An array converted from the given value with big endian</returns>
		private byte[] UInt32ToBigEndianBytes(uint x)
		{
			var result = new byte[]
			{
				(byte)((x >> 24) & 0xff),
				(byte)((x >> 16) & 0xff),
				(byte)((x >> 8) & 0xff),
				(byte)(x & 0xff)
			};
			return result;
		}

		/// <summary>
		///     calculate the crc32 hash
		/// </summary>
		/// <param name="str"></param>
		public string CalculateHash(String str)
		{
			var bs = Encoding.Default.GetBytes(str);
			byte[] c = ComputeHash(bs);
			var hash = new StringBuilder();
			for (int i = 0; i < c.Length; i++)
			{
				hash.Append(c[i].ToString("x2"));
			}

			return hash.ToString();
		}

		/// <summary>
		///     calculates the hash from a string array
		/// </summary>
		/// <remarks>
		///     need this only for some special things,
		///     when the new line is not LF(os understandable)
		/// </remarks>
		/// <param name="lines"></param>
		/// <returns></returns>
		public string CalculateHash(string[] lines)
		{
			var str = "";
			foreach (var item in lines)
			{
				str += item;
			}

			var bs = Encoding.Default.GetBytes(str);
			var c = ComputeHash(bs);
			var hash = new StringBuilder();
			for (int i = 0; i < c.Length; i++)
			{
				hash.Append(c[i].ToString("x2"));
			}

			return hash.ToString();
		}
	}
}
