#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// ambientLightColour (register 0), then for the three lights: position (1-3), falloff (4-6),
// maxRange (7-9) and colour (10-12). A light adds its colour within its range, fading as
// (1 - distance / range) ^ falloff; a range of 0 turns it off.
uniform vec4 ps_uniforms_vec4[13];
varying vec4 vWorldPosition;
varying vec4 vColour;

void main()
{
    vec3 light = ps_uniforms_vec4[0].rgb;
    for (int i = 0; i < 3; i++)
    {
        float range = ps_uniforms_vec4[7 + i].x;
        if (range > 0.0)
        {
            float d = distance(vWorldPosition.xyz, ps_uniforms_vec4[1 + i].xyz);
            light += ps_uniforms_vec4[10 + i].rgb * pow(clamp(1.0 - d / range, 0.0, 1.0), ps_uniforms_vec4[4 + i].x);
        }
    }
    gl_FragColor = vec4(vColour.rgb * light, vColour.a);
}
