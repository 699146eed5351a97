/*
 * Splits a line into tokens at any of the delimiter characters (blank, tab, line feed and carriage
 * return unless others are given); runs of delimiters give no empty tokens. nextToken throws
 * InvalidOperationException when no token is left.
 */
namespace Alignment
{
	using System;

	public class StringTokenizer
	{
		private readonly string[] tokens;
		private int pos;

		public StringTokenizer(string line) : this(line, " \t\n\r\f")
		{
		}

		public StringTokenizer(string line, string delim)
		{
			tokens = line.Split(delim.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		public string nextToken()
		{
			if (pos >= tokens.Length)
				throw new InvalidOperationException("No more tokens");
			return tokens[pos++];
		}
	}
}
