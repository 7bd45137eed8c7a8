#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// Runs after SpriteBatch's own vertex shader, whose outputs these are.
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
// BloomIntensity, BaseIntensity, BloomSaturation and BaseSaturation (registers 0-3). The bloom is
// on sampler 0, the base scene on sampler 1.
uniform vec4 ps_uniforms_vec4[4];
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;

vec4 saturation(vec4 c, float amount)
{
    float grey = dot(c.rgb, vec3(0.3, 0.59, 0.11));
    return mix(vec4(grey), c, amount);
}

void main()
{
    vec4 bloom = saturation(texture2D(ps_s0, vTexCoord0.xy), ps_uniforms_vec4[2].x) * ps_uniforms_vec4[0].x;
    vec4 base = saturation(texture2D(ps_s1, vTexCoord0.xy), ps_uniforms_vec4[3].x) * ps_uniforms_vec4[1].x;
    gl_FragColor = base * (1.0 - clamp(bloom, 0.0, 1.0)) + bloom;
}
