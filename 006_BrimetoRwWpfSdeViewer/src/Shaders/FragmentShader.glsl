// Mixes the renderer's colour and depth buffers into the frame: each pixel takes the colour of
// usTexture and the depth of usDepth, so later OpenGL objects are hidden behind nearer points.
#version 120

uniform sampler2D usTexture;
uniform sampler2D usDepth;

varying vec2 vTexCoord;

void main()
{
    vec4 color = texture2D(usTexture, vTexCoord);
    gl_FragColor = vec4(color.rgb, 1.0);
    gl_FragDepth = texture2D(usDepth, vTexCoord).r;
}
