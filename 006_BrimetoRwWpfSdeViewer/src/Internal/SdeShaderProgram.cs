/*
 * Lazily compiles and links one process-wide shader program from vertex and fragment sources
 * stored as UTF-8 resources, then makes it current. UseShaderProgram compiles on first use. If
 * making the program current raises a GL error, it rebuilds the program once and retries, and
 * throws InvalidProgramException if that also fails. GetUniformLocation queries the same program
 * object, so its results are only meaningful after UseShaderProgram has succeeded in the current
 * context.
 */
using System.Text;
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using SharpGL.SceneGraph.Shaders;
using Brimeto.Rw.Wpf.SdeViewer.Properties;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

internal static class SdeShaderProgram
{
    /// <summary>
    /// A single ShaderProgram object, reused by every compile; a rebuild creates it again in the
    /// context passed in.
    /// </summary>
    private static readonly ShaderProgram ShaderProgram = new();
    /// <summary>
    /// Set only after a successful link, so any compile or link exception leaves it false and the
    /// next use tries again.
    /// </summary>
    private static bool _isShaderProgramCompiled;

    private static ILog Logger => LogManager.GetLogger(typeof(Brimeto.Rw.Wpf.SdeViewer.Internal.SdeShaderProgram).Name);

    public static void UseShaderProgram(OpenGL gl)
    {
        if (!_isShaderProgramCompiled)
        {
            Logger.Info("Compiling vertex and fragment shaders...");
            CompileShaderProgram(gl);
        }
        // glGetError returns and clears the pending error, so calling it first discards errors
        // from earlier GL calls; the check below then reflects only UseProgram.
        gl.GetErrorCode(); // ignore cached error codes
        gl.UseProgram(ShaderProgram.ProgramObject);
        var errorCode = gl.GetErrorCode();

        if (errorCode == ErrorCode.NoError)
        {
            return;
        }

        // A failing UseProgram is treated as an unusable program: the flag is cleared and the
        // program is rebuilt in the current context before one retry.
        Logger.WarnFormat("Re-Compiling vertex and fragment shaders after '{0}'...", errorCode);
        _isShaderProgramCompiled = false;
        CompileShaderProgram(gl);
        gl.UseProgram(ShaderProgram.ProgramObject);
        errorCode = gl.GetErrorCode();

        if (errorCode == ErrorCode.NoError)
        {
            return;
        }

        var errorText = gl.GetErrorDescription((uint)errorCode);
        throw new System.InvalidProgramException("gl.UseProgram(shader) failed with '" + errorText + "' (" + errorCode + ")");
    }

    /// <summary>
    /// Standard GL behaviour returns -1 when the name is not an active uniform of the program.
    /// </summary>
    public static int GetUniformLocation(OpenGL gl, string name)
    {
        return gl.GetUniformLocation(ShaderProgram.ProgramObject, name);
    }

    /// <summary>
    /// Compiles both shaders before checking either, so both info logs get logged. Logs are
    /// flattened to one line each. Throws InvalidOperationException on a compile or link failure.
    /// </summary>
    private static void CompileShaderProgram(OpenGL gl)
    {
        var vertexShader = new VertexShader();
        vertexShader.CreateInContext(gl);
        vertexShader.SetSource(Encoding.UTF8.GetString(Resources.VertexShader));

        var fragmentShader = new FragmentShader();
        fragmentShader.CreateInContext(gl);
        fragmentShader.SetSource(Encoding.UTF8.GetString(Resources.FragmentShader));

        vertexShader.Compile();
        fragmentShader.Compile();

        // Empty-string substitution keeps the Replace calls and the message concatenation working
        // when a shader reports no info log.
        var infoLogVertexShader = vertexShader.InfoLog ?? string.Empty;
        var infoLogFragmentShader = fragmentShader.InfoLog ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(infoLogVertexShader))
        {
            Logger.DebugFormat("VertexShader  : {0}", infoLogVertexShader.Replace("\n", " "));
        }

        if (!string.IsNullOrWhiteSpace(infoLogFragmentShader))
        {
            Logger.DebugFormat("FragmentShader: {0}", infoLogFragmentShader.Replace("\n", " "));
        }

        if (vertexShader.CompileStatus != true)
        {
            var message = "Failed to compile vertex shader! Message: " + infoLogVertexShader;
            vertexShader.DestroyInContext(gl);
            fragmentShader.DestroyInContext(gl);
            Logger.Error(message);
            throw new System.InvalidOperationException(message);
        }

        if (fragmentShader.CompileStatus != true)
        {
            var message = "Failed to compile fragment shader! Message: " + infoLogFragmentShader;
            vertexShader.DestroyInContext(gl);
            fragmentShader.DestroyInContext(gl);
            Logger.Error(message);
            throw new System.InvalidOperationException(message);
        }

        // The program is created and the shaders attached only after both have compiled
        // successfully.
        if (gl.IsProgram(ShaderProgram.ProgramObject))
        {
            gl.DeleteProgram(ShaderProgram.ProgramObject);
        }
        ShaderProgram.CreateInContext(gl);
        ShaderProgram.AttachShader(vertexShader);
        ShaderProgram.AttachShader(fragmentShader);
        ShaderProgram.Link();
        // Shaders are flagged for deletion here and freed once the program that holds them is deleted.
        vertexShader.DestroyInContext(gl);
        fragmentShader.DestroyInContext(gl);

        if (ShaderProgram.LinkStatus != true)
        {
            throw new System.InvalidOperationException("shader compilation failed");
        }

        _isShaderProgramCompiled = true;
        Logger.Info("Shaders are ready");
    }
}
