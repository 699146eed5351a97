using System.Collections.Generic;
using System.IO;

namespace MelviZa.WinHelp
{
	/// <summary>
	///     this class is written for searching stuff
	///     long function name but shows what my function does
	/// </summary>
	public static class DirectoryScan
	{
		/// <summary>
		///     a method to find the certain fileanme in a Windows path
		/// </summary>
		/// <param name="pathname"></param>
		/// <param name="searchname"></param>
		/// <param name="withSubDirectories"></param>
		/// <returns></returns>
		public static string FindFileByName(string pathname, string searchname, bool withSubDirectories)
		{
			string path = GetCorrectDirectoryName(pathname);

			if (Directory.Exists(path))
			{
				return FindFilenameInDirectory(path, searchname, withSubDirectories);
			}

			//if not found
			return string.Empty;
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="ext"></param>
		public static string[] FindFilesByExt(string filename, string ext)
		{
			return FindFilesByExt(filename, ext, true);
		}

		/// <summary>
		///     with nesting options
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="ext"></param>
		/// <param name="withSubDirectories"></param>
		public static string[] FindFilesByExt(string filename, string ext, bool withSubDirectories)
		{
			string path = GetCorrectDirectoryName(filename);

			if (Directory.Exists(path))
			{
				var list = FindFilesInDirectoryByExt(path, ext, withSubDirectories);
				return list.ToArray();
			}

			//if not found
			return new string[0];
		}

		/// <summary>
		///     i want only the directory names
		///     and files might also be pathnames
		/// </summary>
		/// <param name="filename">the variable to check whether it is a file or a directory</param>
		/// <returns>a valid pathname</returns>
		public static string GetCorrectDirectoryName(string filename)
		{
			string correctPath = filename;

			try
			{
				if (Directory.Exists(filename) || File.Exists(filename))
				{
					if ((File.GetAttributes(filename) & FileAttributes.Directory) != FileAttributes.Directory)
					{
						correctPath = Path.GetDirectoryName(filename);
					}
				}
			}
			catch
			{
			}

			return correctPath;
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="filename">folder to start searching</param>
		/// <param name="ext">extensions to find GPX</param>
		public static List<string> FindFilesByExt(string filename, string[] ext)
		{
			string path = GetCorrectDirectoryName(filename);

			if (Directory.Exists(path))
			{
				return FindFilesInDirectoryByExt(path, ext);
			}

			//nothing found
			return new List<string>();
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="pathName">pathname to file</param>
		/// <param name="ext">extensions to find</param>
		private static List<string> FindFilesInDirectoryByExt(string pathName, string[] ext)
		{
			return FindFilesInDirectoryByExt(pathName, ext, true);
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="pathName">pathname to file</param>
		/// <param name="ext">extensions to find</param>
		private static List<string> FindFilesInDirectoryByExt(string pathName, string[] ext, bool withSubDirectories)
		{
			var result = new List<string>();

			if (Directory.Exists(pathName))
			{
				foreach (var f in Directory.GetFiles(pathName))
				{
					if (IsExtFile(f, ext))
					{
						result.Add(f);
					}
				}
				if (withSubDirectories)
				{
					foreach (string d in Directory.GetDirectories(pathName))
					{
						result.AddRange(FindFilesInDirectoryByExt(d, ext));
					}
				}
			}

			return result;
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="pathName">pathname to file</param>
		/// <param name="ext">extension to find</param>
		private static List<string> FindFilesInDirectoryByExt(string pathName, string ext)
		{
			return FindFilesInDirectoryByExt(pathName, ext, true);
		}


		/// <summary>
		///     method for recursive directory search
		/// </summary>
		/// <param name="pathName"></param>
		/// <param name="filename"></param>
		/// <param name="withSubDirectories"></param>
		/// <returns></returns>
		private static string FindFilenameInDirectory(string pathName, string filename, bool withSubDirectories)
		{
			if (Directory.Exists(pathName))
			{
				foreach (var f in Directory.GetFiles(pathName))
				{
					if (MatchesFilename(f, filename))
					{
						return f;
					}
				}
				if (withSubDirectories)
				{
					foreach (var d in Directory.GetDirectories(pathName))
					{
						var r = FindFilenameInDirectory(d, filename, true);
						if (!string.IsNullOrEmpty(r))
						{
							return r;
						}
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		///     find files by extension
		/// </summary>
		/// <param name="pathName">pathname to file</param>
		/// <param name="ext">extensions to find</param>
		private static List<string> FindFilesInDirectoryByExt(string pathName, string ext, bool withSubDirectories)
		{
			var result = new List<string>();

			if (Directory.Exists(pathName))
			{
				foreach (var f in Directory.GetFiles(pathName))
				{
					if (IsExtFile(f, ext))
					{
						result.Add(f);
					}
				}

				if (withSubDirectories)
				{
					foreach (string d in Directory.GetDirectories(pathName))
					{
						result.AddRange(FindFilesInDirectoryByExt(d, ext));
					}
				}
			}

			return result;
		}

		/// <summary>
		///     checks whether the extension matches the end of filename
		///     considers case insensitive compare
		/// </summary>
		/// <param name="f">filename</param>
		/// <param name="ext">extenstion</param>
		/// <returns>filename ends with extension?</returns>
		public static bool IsExtFile(string f, string ext)
		{
			return f != null && f.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		///     checks whether the extension matches the end of filename
		///     considers case insensitive compare
		/// </summary>
		/// <param name="f">filename</param>
		/// <param name="ext">extenstion</param>
		/// <returns>filename ends with extension?</returns>
		public static bool IsExtFile(string f, string[] ext)
		{
			if (!string.IsNullOrEmpty(f))
			{
				foreach (var item in ext)
				{
					if (f.EndsWith(item, System.StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		///     method checks wether the pathname matches with the filenamepath
		/// </summary>
		/// <param name="foundFile">the filenamepath to check for filename</param>
		/// <param name="filename">the filename to search</param>
		/// <returns>true when the filename is matching the end of foundfile</returns>
		public static bool MatchesFilename(string foundFile, string filename)
		{
			if (!string.IsNullOrEmpty(foundFile))
			{
				var name = Path.GetFileName(foundFile);
				return filename.Equals(name, System.StringComparison.OrdinalIgnoreCase);
			}

			return false;
		}
	}
}
