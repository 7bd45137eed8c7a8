#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// World (registers 0-3), View (4-7) and Projection (8-11), a column of the matrix in each
// register, then MaterialColour (12).
uniform vec4 vs_uniforms_vec4[13];
uniform vec4 posFixup;
attribute vec4 vs_v0;
varying vec4 vWorldPosition;
varying vec4 vColour;

vec4 transform(vec4 v, int m)
{
    return vec4(dot(v, vs_uniforms_vec4[m]), dot(v, vs_uniforms_vec4[m + 1]),
                dot(v, vs_uniforms_vec4[m + 2]), dot(v, vs_uniforms_vec4[m + 3]));
}

void main()
{
    vWorldPosition = transform(vs_v0, 0);
    vColour = vs_uniforms_vec4[12];
    gl_Position = transform(transform(vWorldPosition, 4), 8);
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
