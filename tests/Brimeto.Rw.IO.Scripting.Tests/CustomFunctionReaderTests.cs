/*
 * Checks loading of custom profile scripts. A script file has a header of comments and name =
 * value constants, a '#' line, then a body encoded with SourceCodeSerializer.Encrypt. The loader
 * compiles it into a delegate that returns points. The tests cover a successful compile, compile
 * errors, cancellation and malformed files.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.IO.Scripting;
using Xunit;

namespace Brimeto.Rw.IO.Scripting.Tests
{
    public class CustomFunctionReaderTests
    {
        private static string ScriptFile(string body)
        {
            // halfWidth becomes a number, and top, with two values, becomes a point that the body
            // uses directly as an array element.
            return "// custom profile\nhalfWidth = 1.5\ntop = 0.5, 4.25\n#\n" + SourceCodeSerializer.Encrypt(body);
        }

        [Fact]
        public async Task ScriptCompilesWithItsConstantsAndPoints()
        {
            var text = ScriptFile("return new[] { new Point2D(-halfWidth, 0), top, new Point2D(halfWidth, 0) };");
            var func = await CustomFunctionReader.LoadAsync(new StringReader(text), CancellationToken.None);

            // The body ignores both delegate arguments, so null is enough here. points[0].X is
            // -halfWidth = -1.5, and points[1] is top, with Y 4.25.
            var points = func(null, null);
            Assert.Equal(3, points.Length);
            Assert.Equal(-1.5, points[0].X);
            Assert.Equal(4.25, points[1].Y);
        }

        [Fact]
        public async Task ScriptThatDoesNotCompileReportsDiagnostics()
        {
            var text = ScriptFile("return undefinedName;");
            var ex = await Assert.ThrowsAsync<CustomFunctionReaderException>(() => CustomFunctionReader.LoadAsync(new StringReader(text), CancellationToken.None));
            Assert.NotEmpty(ex.Diagnostics);
        }

        [Fact]
        public async Task CancelledLoadOfAValidFileReportsCancellation()
        {
            var text = ScriptFile("return new Point2D[0];");
            // The token is already cancelled, so the load must stop with a cancellation exception
            // even though the script is valid.
            await Assert.ThrowsAnyAsync<System.OperationCanceledException>(() => CustomFunctionReader.LoadAsync(new StringReader(text), new CancellationToken(true)));
        }

        [Fact]
        public async Task FileWithoutSectionMarkOrWithBrokenBodyIsRejected()
        {
            await Assert.ThrowsAsync<CustomFunctionReaderException>(() => CustomFunctionReader.LoadAsync(new StringReader("a = 1\n"), CancellationToken.None));
            // The first file has no '#' mark; the second has one but a body that cannot be
            // decoded. Both must surface as the reader's own exception.
            await Assert.ThrowsAsync<CustomFunctionReaderException>(() => CustomFunctionReader.LoadAsync(new StringReader("a = 1\n#\nnot base64!"), CancellationToken.None));
        }
    }
}
