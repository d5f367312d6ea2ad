// HUD effect, fragment shader (GLSL 1.10): two rings around the quad's centre, the outer one
// filled clockwise from the direction of gRightPoint to healthRatio, the inner one to energyRatio.
// ps_uniforms_vec4 holds gCircleCenter, gRightPoint, healthRatio and energyRatio in this order.
uniform vec4 ps_uniforms_vec4[4];
varying vec2 vTexCoord;
varying vec2 vPosition;

void main()
{
    vec2 p = vTexCoord * 2.0 - 1.0;
    float radius = length(p);
    vec2 right = normalize(ps_uniforms_vec4[1].xy - ps_uniforms_vec4[0].xy);
    vec2 d = vPosition - ps_uniforms_vec4[0].xy;
    // World y grows upward, so clockwise on the screen is the negative angle.
    float fraction = atan(right.y * d.x - right.x * d.y, dot(right, d)) / 6.2831853;
    if (fraction < 0.0)
        fraction += 1.0;
    if (radius > 0.85 && radius <= 1.0 && fraction <= ps_uniforms_vec4[2].x)
        gl_FragColor = vec4(0.2, 0.9, 0.2, 1.0);
    else if (radius > 0.65 && radius <= 0.8 && fraction <= ps_uniforms_vec4[3].x)
        gl_FragColor = vec4(1.0, 0.8, 0.1, 1.0);
    else
        discard;
}
