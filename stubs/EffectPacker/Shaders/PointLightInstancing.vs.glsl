#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// As PointLight.vs.glsl, with each instance's world matrix (a row in each of vs_v1 to vs_v4)
// and colour (vs_v5) from the second vertex stream.
uniform vec4 vs_uniforms_vec4[13];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
attribute vec4 vs_v3;
attribute vec4 vs_v4;
attribute vec4 vs_v5;
varying vec4 vWorldPosition;
varying vec4 vColour;

vec4 transform(vec4 v, int m)
{
    return vec4(dot(v, vs_uniforms_vec4[m]), dot(v, vs_uniforms_vec4[m + 1]),
                dot(v, vs_uniforms_vec4[m + 2]), dot(v, vs_uniforms_vec4[m + 3]));
}

void main()
{
    vec4 instance = vs_v0.x * vs_v1 + vs_v0.y * vs_v2 + vs_v0.z * vs_v3 + vs_v0.w * vs_v4;
    vWorldPosition = transform(instance, 0);
    vColour = vs_v5;
    gl_Position = transform(transform(vWorldPosition, 4), 8);
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
