using System.Collections.Generic;
using System.IO;

namespace MelviZa.WinHelp
{
	/// <summary>
	///     helper methods to copy directories
	/// </summary>
	public static class CopyDir
	{
		/// <summary>
		///     copy the directory without filter
		/// </summary>
		/// <param name="sourceDirectory">source path</param>
		/// <param name="targetDirectory">directory to copy to</param>
		/// <param name="allowOverwrite">when a file already exists, it is going to overwrite, may be not special option</param>
		public static void Copy(string sourceDirectory, string targetDirectory, bool allowOverwrite)
		{
			if (Directory.Exists(sourceDirectory))
			{
				if (!Directory.Exists(targetDirectory))
				{
					Directory.CreateDirectory(targetDirectory);
				}

				var diSource = new DirectoryInfo(sourceDirectory);
				var diTarget = new DirectoryInfo(targetDirectory);

				CopyAll(diSource, diTarget, allowOverwrite);
			}
		}

		/// <summary>
		///     copy a directory with some extensions
		/// </summary>
		/// <remarks>recursive search</remarks>
		/// <param name="sourceDirectory">source path</param>
		/// <param name="targetDirectory">directory to copy to</param>
		/// <param name="extension">one extesion only</param>
		/// <param name="allowOverwrite">allows to overwrite once existing files</param>
		public static void Copy(string sourceDirectory, string targetDirectory, string extension, bool allowOverwrite)
		{
			var diSource = new DirectoryInfo(sourceDirectory);
			var diTarget = new DirectoryInfo(targetDirectory);

			CopyAll(diSource, diTarget, extension, allowOverwrite);
		}

		/// <summary>
		///     copy a directory with some extensions
		/// </summary>
		/// <remarks>recursive search</remarks>
		/// <param name="sourceDirectory">source path</param>
		/// <param name="targetDirectory">directory to copy to</param>
		/// <param name="extension">one extesion only</param>
		/// <returns>returns a list of files which are not copied</returns>
		public static List<string> Copy(string sourceDirectory, string targetDirectory, string extension)
		{
			var diSource = new DirectoryInfo(sourceDirectory);
			var diTarget = new DirectoryInfo(targetDirectory);

			return CopyAll(diSource, diTarget, extension);
		}

		/// <summary>
		///     Copy an entire directory and all its content by copying all the files in the source directory and
		///     then doind a recursive call to xCopy passing each subdirectory.
		///     <para />
		///     This method will copy a directory to another location.
		/// </summary>
		/// <param name="source">source directory</param>
		/// <param name="target">target directory</param>
		/// <param name="allowOverwrite"></param>
		public static void CopyAll(DirectoryInfo source, DirectoryInfo target, bool allowOverwrite)
		{
			if (!Directory.Exists(target.FullName))
			{
				Directory.CreateDirectory(target.FullName);
			}

			// Copy each file into the new directory.
			foreach (var fi in source.GetFiles())
			{
				var filename = Path.Combine(target.ToString(), fi.Name);

				if (!allowOverwrite)
				{
					if (File.Exists(filename))
					{
						throw new FileAlreadyExistsException(fi.FullName);
					}
				}

				fi.CopyTo(filename, allowOverwrite);
			}

			// Copy each subdirectory using recursion.
			foreach (var diSourceSubDir in source.GetDirectories())
			{
				var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				CopyAll(diSourceSubDir, nextTargetSubDir, allowOverwrite);
			}
		}

		/// <summary>
		///     copy everyting from the one path to another and with a given extension
		/// </summary>
		/// <param name="source">source path</param>
		/// <param name="target">target directory</param>
		/// <param name="extension">the extension to copy</param>
		/// <param name="allowOverwrite"></param>
		public static void CopyAll(DirectoryInfo source, DirectoryInfo target, string extension, bool allowOverwrite)
		{
			if (!Directory.Exists(target.FullName))
			{
				Directory.CreateDirectory(target.FullName);
			}

			var e = extension.ToLower();

			// Copy each file into the new directory.
			foreach (var fi in source.GetFiles())
			{
				//split it off
				if (fi.Extension.ToLower() == e)
				{
					var filename = Path.Combine(target.ToString(), fi.Name);
					if (!allowOverwrite)
					{
						if (File.Exists(filename))
						{
							throw new FileAlreadyExistsException(fi.FullName);
						}
					}

					fi.CopyTo(filename, allowOverwrite);
				}
			}

			// Copy each subdirectory using recursion.
			foreach (var diSourceSubDir in source.GetDirectories())
			{
				var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				CopyAll(diSourceSubDir, nextTargetSubDir, extension, allowOverwrite);
			}
		} //CopyAll

		/// <summary>
		///     copy everyting from the one path to another and with a given extension
		/// </summary>
		/// <param name="source">source path</param>
		/// <param name="target">the target directory</param>
		/// <param name="extension">the extension to build the filter for copy</param>
		/// <returns>a list of all not copied files</returns>
		public static List<string> CopyAll(DirectoryInfo source, DirectoryInfo target, string extension)
		{
			var result = new List<string>();

			if (!Directory.Exists(target.FullName))
			{
				Directory.CreateDirectory(target.FullName);
			}

			var e = extension.ToLower();

			// Copy each file into the new directory.
			foreach (var fi in source.GetFiles())
			{
				//split it off
				if (fi.Extension.ToLower() == e)
				{
					var filename = Path.Combine(target.ToString(), fi.Name);
					if (File.Exists(filename))
					{
						//we canot copy it
						//build the new filename together
						var d = "";
						try
						{
							d = fi.Directory.Name;
						}
						catch (System.Exception)
						{
						}
						result.Add(d + @"\" + fi.Name);
					}
					else
					{
						fi.CopyTo(filename, false);
					}
				}
			}

			// Copy each subdirectory using recursion.
			foreach (var diSourceSubDir in source.GetDirectories())
			{
				var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				result.AddRange(CopyAll(diSourceSubDir, nextTargetSubDir, extension));
			}

			return result;
		} //CopyAll

	} //class
} //namespace
