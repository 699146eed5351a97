/*
 * Keeps an RGBA8 colour texture and a single-channel float depth texture, plus ColorBuffer and
 * DepthBuffer arrays with one entry per pixel. CombineBuffersWithShader uploads both arrays and
 * draws a full-viewport quad through the shader program with depth testing on. It saves matrices,
 * attributes and the draw buffer beforehand and restores them afterwards. Resize must run first on
 * a current context, since it creates the textures and arrays the draw reads.
 */
using SharpGL;
using SharpGL.Enumerations;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

internal sealed class SdeBufferMixer
{
    private readonly uint[] _textureIds;
    private int _width;
    private int _height;

    public int[] ColorBuffer { get; private set; }
    public int[] DepthBuffer { get; private set; }

    public SdeBufferMixer()
    {
        // uint.MaxValue marks the texture names as not yet generated.
        _textureIds = [uint.MaxValue, uint.MaxValue];
    }

    public void Resize(OpenGL gl, int width, int height)
    {
        // Old names are deleted before new ones are generated, so repeated Resize calls do not
        // pile up textures.
        if (_textureIds[0] != uint.MaxValue)
        {
            gl.DeleteTextures(2, _textureIds);
        }

        gl.GenTextures(2, _textureIds);
        gl.BindTexture(OpenGL.GL_TEXTURE_2D, _textureIds[0]);
        // Nearest filtering samples exactly one texel and never mixes neighbouring colour or depth
        // values.
        gl.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_NEAREST);
        gl.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_NEAREST);
        gl.TexImage2D(OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_RGBA8,
            width, height, 0, OpenGL.GL_RGBA, OpenGL.GL_UNSIGNED_BYTE, null);

        gl.BindTexture(OpenGL.GL_TEXTURE_2D, _textureIds[1]);
        gl.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_NEAREST);
        gl.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_NEAREST);
        gl.TexImage2D(OpenGL.GL_TEXTURE_2D, 0, 0x822E /* GL_R32F */,
            width, height, 0, OpenGL.GL_RED, OpenGL.GL_FLOAT, null);
        _width = width;
        _height = height;

        // One int per pixel. For example, 640×480 gives 307200 entries.
        ColorBuffer = new int[width * height];
        DepthBuffer = new int[width * height];
    }

    public void CombineBuffersWithShader(OpenGL gl)
    {
        gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
        var matrixModeFromGl = new int[1];
        // The current matrix mode is read so it can be restored at the end.
        gl.GetInteger(OpenGL.GL_MATRIX_MODE, matrixModeFromGl);

        gl.MatrixMode(OpenGL.GL_PROJECTION);
        gl.PushMatrix();
        gl.MatrixMode(OpenGL.GL_MODELVIEW);
        gl.PushMatrix();
        // The enables and disables below are undone by the matching PopAttrib.
        gl.PushAttrib(OpenGL.GL_PIXEL_MODE_BIT | OpenGL.GL_DEPTH_BUFFER_BIT | OpenGL.GL_STENCIL_BUFFER_BIT |
                      OpenGL.GL_ENABLE_BIT | OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_TEXTURE_BIT);
        gl.PushClientAttrib(OpenGL.GL_CLIENT_PIXEL_STORE_BIT);

        var drawBufferFromGl = new int[1];
        gl.GetInteger(GetTarget.DrawBuffer, drawBufferFromGl);

        var abfo = new int[1];
        gl.GetInteger(OpenGL.GL_FRAMEBUFFER_BINDING_EXT, abfo);

        gl.BindBuffer(OpenGL.GL_FRAMEBUFFER_BINDING_EXT, 0);

        // With identity matrices, quad vertices from −1 to 1 are clip coordinates that cover the
        // whole viewport.
        gl.Viewport(0, 0, _width, _height);
        gl.MatrixMode(OpenGL.GL_PROJECTION);
        gl.LoadIdentity();
        gl.MatrixMode(OpenGL.GL_MODELVIEW);
        gl.LoadIdentity();
        gl.RasterPos(0, 0, 0.0f);

        gl.Disable(OpenGL.GL_NORMALIZE);
        gl.Disable(OpenGL.GL_ALPHA_TEST);
        gl.Disable(OpenGL.GL_BLEND);
        gl.Disable(OpenGL.GL_FOG);
        gl.Disable(OpenGL.GL_DITHER);
        gl.Disable(OpenGL.GL_COLOR_LOGIC_OP);
        gl.Disable(OpenGL.GL_STENCIL_TEST);
        gl.Disable(OpenGL.GL_LIGHTING);
        gl.Disable(OpenGL.GL_COLOR_MATERIAL);

        gl.Enable(OpenGL.GL_DEPTH_TEST);
        gl.Enable(OpenGL.GL_TEXTURE_2D);

        SdeShaderProgram.UseShaderProgram(gl);
        gl.ActiveTexture(OpenGL.GL_TEXTURE0);
        gl.BindTexture(OpenGL.GL_TEXTURE_2D, _textureIds[0]);
        // The sampler uniforms bind to texture units 0 and 1, matching the ActiveTexture calls.
        gl.Uniform1(SdeShaderProgram.GetUniformLocation(gl, "usTexture"), 0);
        gl.TexSubImage2D(OpenGL.GL_TEXTURE_2D, 0, 0, 0, _width, _height,
            OpenGL.GL_RGBA, OpenGL.GL_UNSIGNED_BYTE, ColorBuffer);

        gl.ActiveTexture(OpenGL.GL_TEXTURE1);
        gl.BindTexture(OpenGL.GL_TEXTURE_2D, _textureIds[1]);
        gl.Uniform1(SdeShaderProgram.GetUniformLocation(gl, "usDepth"), 1);
        gl.TexSubImage2D(OpenGL.GL_TEXTURE_2D, 0, 0, 0, _width, _height,
            OpenGL.GL_RED, OpenGL.GL_FLOAT, DepthBuffer);

        gl.Begin(OpenGL.GL_QUADS);
        // Texture coordinate t = 1 is placed at the bottom, which flips the image so that the
        // first buffer row appears at the top.
        gl.TexCoord(0.0f, 1.0f);
        gl.Vertex(-1f, -1f);
        gl.TexCoord(1.0f, 1.0f);
        gl.Vertex(1, -1f);
        gl.TexCoord(1.0f, 0.0f);
        gl.Vertex(1f, 1.0f);
        gl.TexCoord(0.0f, 0.0f);
        gl.Vertex(-1f, 1f);
        gl.End();

        gl.UseProgram(0);

        // Matrices are popped in the reverse order of the pushes.
        gl.MatrixMode(OpenGL.GL_MODELVIEW);
        gl.PopMatrix();
        gl.MatrixMode(OpenGL.GL_PROJECTION);
        gl.PopMatrix();

        gl.MatrixMode((uint)matrixModeFromGl[0]);

        gl.PopClientAttrib();
        gl.PopAttrib();
        gl.DrawBuffer((uint)drawBufferFromGl[0]);
    }
}
