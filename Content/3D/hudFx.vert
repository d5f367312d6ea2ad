// HUD effect, vertex shader (GLSL 1.10): the quad's position times World, View and Proj; the
// untransformed position goes on to the fragment shader.
// vs_uniforms_vec4 holds World, View and Proj, four registers each; packed by hudFx.targets.
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec2 vTexCoord;
varying vec2 vPosition;

void main()
{
    mat4 world = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 view = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    mat4 proj = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);
    gl_Position = vs_v0 * world * view * proj;
    vTexCoord = vs_v1.xy;
    vPosition = vs_v0.xy;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
