/*
 * Severities from least to most severe; underlying values run 0 (Debug) to 4 (Fatal). The
 * upper-case names at the end are the host's spellings of the same values.
 */
namespace Brimeto.Rw.Plugins
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
        Fatal,
		VERBOSE = Debug,
		INFORMATION = Info,
		WARNING = Warning,
		ERROR = Error,
	}
}
