namespace Veldemex.IO.Logging
{
	/// <summary>
	/// Interface providing format information for a log.
	/// </summary>
	public interface ILogFormat
	{
		/// <summary>
		/// The format of the date, e.g. yyyymmdd hhmmss
		/// </summary>
		string DateFormat{get;set;}

		/// <summary>
		/// Identifier for start of timestamp
		/// </summary>
		string DateBegin{get;set;}

		/// <summary>
		/// Identifier for end of timestamp
		/// </summary>
		string DateEnd{get;set;}

		/// <summary>
		/// Identifier for beginning of hash entry
		/// </summary>
		string HashBegin{get;set;}

		/// <summary>
		/// Identifier for ending of a hash entry
		/// </summary>
		string HashEnd{get;set;}

		/// <summary>
		/// New line character or string
		/// </summary>
		string NewLine{get;set;}
	}
}
