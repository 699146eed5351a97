/*
 * The message half of CustomFunctionReaderException: a compilation failure of a custom function
 * script is reported with the compiler's diagnostics, one per line.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis.Scripting;

namespace Brimeto.Rw.IO.Scripting
{
	public partial class CustomFunctionReaderException
	{
		private static string CreateMessage(CompilationErrorException innerException)
		{
			return "Compilation failed:" + Environment.NewLine
				+ string.Join(Environment.NewLine, innerException.Diagnostics.Select(s => s.ToString()));
		}
	}
}
