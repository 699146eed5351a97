// Passes the full-screen quad through and hands its texture coordinate to the fragment shader.
#version 120

varying vec2 vTexCoord;

void main()
{
    vTexCoord = gl_MultiTexCoord0.xy;
    gl_Position = gl_Vertex;
}
