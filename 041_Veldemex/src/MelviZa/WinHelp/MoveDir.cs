using System.IO;

namespace MelviZa.WinHelp
{
	/// <summary>
	///     helper methods to move directory content
	/// </summary>
	public static class MoveDir
	{
		/// <summary>
		///     move a directory with some extensions
		/// </summary>
		/// <remarks>recursive search</remarks>
		/// <param name="sourceDirectory">source path</param>
		/// <param name="targetDirectory">directory to copy to</param>
		/// <param name="extension">extesions to CopyExtensions for msg files</param>
		/// <param name="allowOverwrite">allows to overwrite once existing files</param>
		public static void Move(string sourceDirectory, string targetDirectory, string extension, bool allowOverwrite)
		{
			var diSource = new DirectoryInfo(sourceDirectory);
			var diTarget = new DirectoryInfo(targetDirectory);

			MoveAll(diSource, diTarget, extension, allowOverwrite);
		}

		/// <summary>
		///     move everyting from the one path to another and with a given extension
		/// </summary>
		/// <param name="source">source path</param>
		/// <param name="target">target directory</param>
		/// <param name="extension">extension</param>
		/// <param name="allowOverwrite"></param>
		public static void MoveAll(DirectoryInfo source, DirectoryInfo target, string extension, bool allowOverwrite)
		{
			if (!Directory.Exists(target.FullName)) Directory.CreateDirectory(target.FullName);

			//a small variable for the extension
			var e = extension.ToLower();

			// Copy each  file into the new directory.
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

					// Delete if already exist
					if (File.Exists(filename) & allowOverwrite)
					{
						File.Delete(filename);
					}
					if (!File.Exists(filename))
					{
						fi.MoveTo(filename);
					}
				} //if
			}

			// Copy each subdirectory using recursion.
			foreach (var diSourceSubDir in source.GetDirectories())
			{
				var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				MoveAll(diSourceSubDir, nextTargetSubDir, extension, allowOverwrite);
			}
		} //MoveAll

	} //class
} //namespace
