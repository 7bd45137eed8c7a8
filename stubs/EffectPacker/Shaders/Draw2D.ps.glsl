#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// Runs after SpriteBatch's own vertex shader, whose outputs these are.
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
// alpha (register 0).
uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D ps_s0;

void main()
{
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * ps_uniforms_vec4[0].x;
}
