using System;

namespace MelviZa.WinHelp
{
	/// <summary>
	///     a user exception for copy methods
	/// </summary>
	public class FileAlreadyExistsException : Exception
	{
		private readonly string m_Filename;

		/// <summary>
		///     the method with only the filename
		/// </summary>
		/// <param name="fileName">the filename of the existing file</param>
		public FileAlreadyExistsException(string fileName) : this("File already exists", fileName)
		{
		}

		/// <summary>
		///     cal with the given filename and errormessage
		/// </summary>
		/// <param name="errorMessage">the error message, may be empty</param>
		/// <param name="fileName">the filename</param>
		public FileAlreadyExistsException(string errorMessage, string fileName) : base(errorMessage)
		{
			m_Filename = fileName;
		}

		/// <summary>
		///     same as above and the inner exception
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <param name="fileName"></param>
		/// <param name="innerEx"></param>
		public FileAlreadyExistsException(string errorMessage, string fileName, Exception innerEx) : base(errorMessage,
			innerEx)
		{
			m_Filename = fileName;
		}

		/// <summary>
		///     returning filename
		/// </summary>
		public string Filename => m_Filename;
	}
}
