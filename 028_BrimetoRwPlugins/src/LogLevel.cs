/*
 * Severities from least to most severe; underlying values run 0 (Debug) to 4 (Fatal).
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
	}
}
