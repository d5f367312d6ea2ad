// HUD effect, fragment shader (GLSL 1.10): two rings around the quad's centre, the outer one
// filled clockwise from the top to healthRatio, the inner one to energyRatio.
// ps_uniforms_vec4[0].x is healthRatio, ps_uniforms_vec4[1].x energyRatio.
uniform vec4 ps_uniforms_vec4[2];
varying vec2 vTexCoord;

void main()
{
    vec2 p = vTexCoord * 2.0 - 1.0;
    float radius = length(p);
    float fraction = atan(p.x, -p.y) / 6.2831853;
    if (fraction < 0.0)
        fraction += 1.0;
    if (radius > 0.85 && radius <= 1.0 && fraction <= ps_uniforms_vec4[0].x)
        gl_FragColor = vec4(0.2, 0.9, 0.2, 1.0);
    else if (radius > 0.65 && radius <= 0.8 && fraction <= ps_uniforms_vec4[1].x)
        gl_FragColor = vec4(1.0, 0.8, 0.1, 1.0);
    else
        discard;
}
