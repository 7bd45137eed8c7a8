#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// Runs after SpriteBatch's own vertex shader, whose outputs these are.
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
// SampleWeights (registers 0-14) and SampleOffsets (15-29).
uniform vec4 ps_uniforms_vec4[30];
uniform sampler2D ps_s0;

void main()
{
    vec4 c = vec4(0.0);
    for (int i = 0; i < 15; i++)
        c += texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[15 + i].xy) * ps_uniforms_vec4[i].x;
    gl_FragColor = c;
}
