/*
 * Exception type for logging errors; Logger throws it when a write gets a priority of zero or
 * less.
 */
using System;


namespace Veldemex.IO.Logging
{

  // -------------------------------------------------------------------------
  /// <summary>
  /// Performs all excepts of logging
  /// </summary>
  public class LoggingException : Exception
  {

    #region Construction
    public LoggingException( string errorMessage) : base(errorMessage)
    {
    }

    public LoggingException( string errorMessage, Exception innerEx) : base(errorMessage, innerEx)
    {
    }
    #endregion
  }

}
