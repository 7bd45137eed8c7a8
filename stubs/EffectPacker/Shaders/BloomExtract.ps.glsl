#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// Runs after SpriteBatch's own vertex shader, whose outputs these are.
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
// BloomThreshold (register 0): keeps what is brighter, rescaled to the whole range.
uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D ps_s0;

void main()
{
    float threshold = ps_uniforms_vec4[0].x;
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = clamp((c - threshold) / (1.0 - threshold), 0.0, 1.0);
}
