/*
 * Shares log format constants: a comment prefix, padding, key names with their separator
 * characters, and feature bits.
 */
using System;
using System.Windows.Forms;

namespace Veldemex.IO.Logging
{
	/// <summary>
	/// Various fields relevant for the internal process of a log.
	/// </summary>
	internal static class LogInternals
	{
		public const string CommentString = "//";
		public const string SpaceString = "   ";
		public const string VersionString = "Version";
		public const string NameString = "Name";
		public const char VersionSplitter = '-';
		public const char NameSplitter = ':';
		public const string Features = "Feat";
		/// <summary>
		/// These are separate bits, so both features together give the value 3.
		/// </summary>
		public const uint FeatureTimestamp = 1;
		public const uint FeatureHash = 2;
	}
}
