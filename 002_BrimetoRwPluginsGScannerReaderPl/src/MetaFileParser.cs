/*
 * Reads the optional device file as key=value lines, trimming both sides; lines without exactly
 * one '=' are skipped, and a repeated key makes Dictionary.Add throw.
 */
using System.Collections.Generic;
using System.IO;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin
{
	internal static class MetaFileParser
	{
		public static IReadOnlyDictionary<string, string> ParseMeta(FileInfo metaFile)
		{
			if (metaFile == null || !metaFile.Exists)
			{
				// the device meta file is optional
				return new Dictionary<string, string>();
			}

			var meta = new Dictionary<string, string>();
			using (var file = new StreamReader(metaFile.FullName))
			{
				var line = file.ReadLine();
				while (line != null)
				{
					var split = line.Split('=');
					if (split.Length == 2)
					{
						meta.Add(split[0].Trim(), split[1].Trim());
					}
					line = file.ReadLine();
				}
			}
			return meta;
		}
	}
}
