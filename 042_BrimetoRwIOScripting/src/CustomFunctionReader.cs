/*
 * Loads a user-defined function from a text file and compiles it with Roslyn scripting into a
 * delegate taking a BSplineTrack and an ITrackInfo and returning a Point2D array. Lines before the
 * first line starting with '#' declare constants and points, each turned into a C# declaration.
 * Everything after that line is base64 ciphertext that SourceCodeSerializer.Decrypt appends as the
 * body of a lambda "(track, ti) => { ... }". The assembled text is evaluated with the core
 * assembly referenced and the core namespaces imported. Failures surface as
 * CustomFunctionReaderException, which carries compiler diagnostics when compilation fails.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.IO.Scripting
{
	public static class CustomFunctionReader
	{
		public const string FileExtensionSbb = ".sbb";
		public const string FileExtensionCis = ".cis";
		public const string FileExtensionNouvlr = ".nouvlr";

		public static async Task<Func<BSplineTrack, ITrackInfo, Point2D[]>> LoadAsync(string filename, System.Threading.CancellationToken ct)
		{
			// The StreamReader is disposed only after the awaited load completes, because the
			// inner overload reads it across awaits.
			using (var r = new StreamReader(filename))
			{
				return await LoadAsync(r, ct).ConfigureAwait(false);
			}
		}

		public static async Task<Func<BSplineTrack, ITrackInfo, Point2D[]>> LoadAsync(TextReader reader, System.Threading.CancellationToken ct)
		{
			var code = new StringBuilder(2048);
			// The script's value is this lambda, so evaluating it yields the delegate; the file's
			// code refers to the parameters by the names track and ti.
			code.AppendLine("(track, ti) => {");

			// Consumes the reader up to and including the '#' line, leaving it positioned at the
			// encrypted body; Decrypt must run after this call.
			if (!await AppendConstantsAndPointsAsync(reader, code, ct).ConfigureAwait(false))
			{
				throw new CustomFunctionReaderException("Invalid file without # section");
			}

			try
			{
				// Decrypt reads all remaining text as base64, so any failure there, such as
				// malformed base64, is reported as corruption.
				SourceCodeSerializer.Decrypt(reader, code);
			}
			catch (Exception ex)
			{
				throw new CustomFunctionReaderException("file is corrupted", ex);
			}

			code.AppendLine("}");

			try
			{
				// Only compilation errors are wrapped; cancellation and other exceptions propagate
				// unchanged.
				return await LoadAsync<Func<BSplineTrack, ITrackInfo, Point2D[]>>(code, ct).ConfigureAwait(false);
			}
			catch (CompilationErrorException ex)
			{
				throw new CustomFunctionReaderException(ex);
			}
		}

		/// <summary>
		/// Imported into the script so the file's code can use these namespaces' types without
		/// qualification.
		/// </summary>
		private static readonly string[] Usings =
        {
		    "System",
            "System.Collections.Generic",
            "System.Linq",
            "Brimeto.Rw.Core.Interpolation.Functions",
            "Brimeto.Rw.Core.Track",
            "Brimeto.Rw.Core.Track.Metadata",
            "Brimeto.Rw.Core.Track.Metadata.IntervalData",
            "Brimeto.Rw.Core.VectorMath",
            "Brimeto.Rw.Core.VectorMath.Geometry",
        };

		/// <summary>
		/// Returns true on reaching a '#' line and false if the input ends without one. Only the
		/// first character is tested after trimming, so "#body" also counts; blank lines and "//"
		/// lines are skipped.
		/// </summary>
		private static async Task<bool> AppendConstantsAndPointsAsync(TextReader reader, StringBuilder code, System.Threading.CancellationToken ct)
		{
			for (string line = await reader.ReadLineAsync().ConfigureAwait(false); line != null; line = await reader.ReadLineAsync().ConfigureAwait(false))
			{
				ct.ThrowIfCancellationRequested();

				line = line.Trim();
				if (line.Length == 0)
				{
					continue;
				}

				if (line[0] == '#')
				{
					return true;
				}

				if (line.StartsWith("//", StringComparison.Ordinal))
				{
					continue;
				}

				AppendSingleConstantOrPoint(line, code);
			}

			return false;
		}

		/// <summary>
		/// Example: "a = 1.5" becomes "const double a = 1.5;", and "p = 1, 2" becomes "Point2D p =
		/// new Point2D( 1, 2);". The comma is searched for only after the '='. The text is inserted
		/// verbatim, so its syntax is checked only at compilation.
		/// </summary>
		private static void AppendSingleConstantOrPoint(string line, StringBuilder code)
		{
			int equalsIdx = line.IndexOf('=');
			if (equalsIdx < 0)
			{
				throw new CustomFunctionReaderException("Missing equals sign: " + line);
			}

			if (line.IndexOf(',', equalsIdx) < 0)
			{
				code.Append("const double ");
				code.Append(line);
				code.Append(';');
				code.AppendLine();
			}
			else
			{
				code.AppendFormat(NumberFormatInfo.InvariantInfo, "Point2D {0}= new Point2D({1});", line.Substring(0, equalsIdx), line.Substring(equalsIdx + 1, line.Length - equalsIdx - 1));
				code.AppendLine();
			}
		}

		private static Task<T> LoadAsync<T>(StringBuilder code, System.Threading.CancellationToken ct)
		{
			var options = ScriptOptions.Default
				.WithOptimizationLevel(OptimizationLevel.Release)
				.AddReferences(new Assembly[] { typeof(ITrackInfo).Assembly })
				.WithImports(Usings);

			// No globals object is passed, so the script sees only its imports and the referenced
			// assembly.
			return CSharpScript.EvaluateAsync<T>(code.ToString(), options, null, null, ct);
		}
	}

	[System.Serializable]
	public partial class CustomFunctionReaderException : ApplicationException
	{
		public CustomFunctionReaderException(CompilationErrorException innerException)
			: this(CreateMessage(innerException), innerException)
		{
		}

		public CustomFunctionReaderException(string message, Exception innerException)
			: base(message, innerException)
		{
			// Diagnostics holds each diagnostic's string form when the inner exception is a
			// compilation error; otherwise it is empty, so it is never null.
			var ce = innerException as Microsoft.CodeAnalysis.Scripting.CompilationErrorException;
			if (ce != null)
			{
				Diagnostics = ce.Diagnostics.Select(s => s.ToString()).ToArray();
			}
			else
			{
				Diagnostics = Array.Empty<string>();
			}
		}

		public CustomFunctionReaderException(string message) : base(message)
		{
			Diagnostics = Array.Empty<string>();
		}

		protected CustomFunctionReaderException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Mirrors GetObjectData; a null stored value is turned into an empty array.
			Diagnostics = (string[])info.GetValue(nameof(Diagnostics), typeof(string[])) ?? Array.Empty<string>();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(Diagnostics), Diagnostics, typeof(string[]));
		}

		public string[] Diagnostics { get; }
	}
}
