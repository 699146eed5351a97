using System.IO;

namespace MelviZa.WinHelp
{
	/// <summary>
	///     some directory helper
	/// </summary>
	public static class DirectoryHelp
	{
		/// <summary>
		/// </summary>
		/// <param name="filename"></param>
		public static bool CheckCreateDirectory(string filename)
		{
			var path = Path.GetDirectoryName(filename);
			if (path == string.Empty)
			{
				return true;
			}
			return CheckCreateDirectoryPath(path);
		}

		/// <summary>
		///     checks whether the given path exists
		///     if not, create it
		///     on error throw an exception
		/// </summary>
		/// <param name="path">to file to the directory</param>
		/// <returns>true: path exits or is created</returns>
		public static bool CheckCreateDirectoryPath(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return true;
		}

		/// <summary>
		///     clears out a dirctory, optional will create it also
		/// </summary>
		/// <param name="pathname">directory to clear</param>
		/// <param name="create">when the directory is not there, create it</param>
		public static void ClearDirectory(string pathname, bool create)
		{
			if (create)
			{
				CheckCreateDirectoryPath(pathname);
			}

			if (Directory.Exists(pathname))
			{
				var dir = new DirectoryInfo(pathname);

				//first all files
				foreach (var file in dir.GetFiles())
				{
					file.Delete();
				}

				//now all directoreis with a possbile recursive call
				foreach (var sub in dir.GetDirectories())
				{
					sub.Delete(true);
				}
			}
		}
	}
}
