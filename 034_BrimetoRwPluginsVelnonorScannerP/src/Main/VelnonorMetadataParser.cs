/*
 * Reads name/value attributes from a VELNONOR metadata text file without an XML parser.
 * EnumerateAttributes walks the file line by line and collects each block from its Attr< line up
 * to the first line containing '}'. It then hands the block to TryParse, which yields an attribute
 * only for well-formed four-line blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Main
{
	public class VelnonorMetadataParser
	{
		private const string AttrPrefix = "Attr<";
		private const string NamePrefix = "Name";
		private const string ValuePrefix = "Value";

		private static readonly int AttrPrefixLen = AttrPrefix.Length;
		private static readonly int NamePrefixLen = NamePrefix.Length;
		private static readonly int ValuePrefixLen = ValuePrefix.Length;

		public VelnonorMetadataParser(string filename)
		{
			Filename = filename;
		}

		public string Filename { get; }

		/// <summary>
		/// The file opens lazily on the first MoveNext and closes when enumeration ends or is
		/// disposed. Lines are trimmed and blank ones skipped. A new Attr&lt; line discards any
		/// unfinished block, and a block still open at the end of the file is dropped.
		/// </summary>
		public IEnumerable<VelnonorAttribute> EnumerateAttributes()
		{
			// parse manually
			// • there is no character escaping and so '<' or '{' characters can only appear in the file as delimiters
			// • XML parsers usually expect a single root node
			// • keep it simple (stupid)
			// • note: we ignore the POINT section

			var withinAttribute = false;
			var buffer = new List<string>(4);
			using (var r = new StreamReader(Filename))
			{
				string line;
				while (null != (line = r.ReadLine()))
				{
					line = line.Trim();
					if (0 == line.Length)
						continue;

					if (line.StartsWith(AttrPrefix, StringComparison.Ordinal))
					{
						buffer.Clear();
						withinAttribute = true;
					}

					if (withinAttribute)
					{
						buffer.Add(line);

						if (line.Contains('}'))
						{
							withinAttribute = false;

							VelnonorAttribute att;
							if (TryParse(buffer, out att))
							{
								yield return att;
							}

							buffer.Clear();
						}
					}
				}
			}
		}

		private static bool TryParse(IReadOnlyList<string> buffer, out VelnonorAttribute attribute)
		{
			// XXX: Do-it-yourself parsing looks ugly and we can probably use XmlReader here, but...
			// XXX: • it requires a root element that we do not want to add
			// XXX: • the dtd specification in the plain text format builds something close to XML
			// XXX: • there is no actual character escaping so '<' and '{' can only be part of that dtd
			// XXX: • buffer[0] -> 'Attr<{type}>{'
			// XXX: • buffer[1] -> 'Name{name}{'
			// XXX: • buffer[2] -> '"{value}"}'
			// XXX: • buffer[3] -> '}'

			attribute = null;

			if (buffer.Count != 4)
			{
				// should never happen, because we are scanning for blocks that are started and closed
				return false;
			}

			// check opening
			var line = buffer[0];
			// Rejects a missing '>' (index -1) and also an empty type such as Attr<>, whose '>'
			// sits exactly at the prefix length; for Attr<string>{ the '>' is at 11, so the type
			// is string.
			var i = line.IndexOf('>');
			if (i <= AttrPrefixLen)
			{
				return false;
			}

			// extract type
			var type = line.Substring(AttrPrefixLen, i - AttrPrefixLen);

			// skip init delimiter
			i = line.IndexOf('{', i);
			if (i < 0)
			{
				return false;
			}

			// extract name
			line = buffer[1];
			if (!line.StartsWith(NamePrefix, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Keeps what follows the prefix, with all double quotes removed and whitespace
			// trimmed, so a line Name "X" gives X; the value line is handled the same way.
			var name = line.Substring(NamePrefixLen)
				.Replace("\"", "")
				.Trim();

			// extract value
			line = buffer[2];
			if (!line.StartsWith(ValuePrefix, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			var value = line.Substring(ValuePrefixLen)
				.Replace("\"", "")
				.Trim();

			attribute = new VelnonorAttribute(type, name, value);
			return true;
		}
	}
}
