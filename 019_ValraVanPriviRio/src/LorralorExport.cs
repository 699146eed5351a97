/*
 * Writes a list of data sets to one text file. It asks each set for its lines in order and tells
 * every set except the last to end with a separator line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValraVan.PriviRio
{
	public class LorralorExport
	{
		public LorralorExport(string filename)
		{
			Filename = filename;
		}

		public string Filename { get; private set; }

		public void Write(IList<PriviRioData> dataSets)
		{
			if (dataSets == null) throw new ArgumentNullException("dataSets");
			var count = dataSets.Count;
			if (count == 0) throw new ArgumentException("no data given?");

			// The StreamWriter creates or overwrites the file. Lines are buffered and flushed once
			// per data set.
			using (var file = new StreamWriter(Filename) { AutoFlush = false })
			{
				var addPostambleToElementsExceptLast = true;
				for (var i = 0; i < count; i++)
				{
					// With three sets, indexes 0 and 1 get the separator and index 2 does not; a
					// single set gets none.
					if (i == count - 1) addPostambleToElementsExceptLast = false;
					var lines = dataSets[i].GetExportLines(addPostambleToElementsExceptLast);
					foreach (var line in lines)
						file.WriteLine(line);
					file.Flush();
				}
			}
		}
	}
}
