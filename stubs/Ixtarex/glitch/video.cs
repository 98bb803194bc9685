// Stand-in for the native graphics library's glitch.video bindings (native library absent).
namespace glitch.video
{
    public enum E_VERTEX_ATTRIBUTE
    {
        EVA_POSITION,
        EVA_NORMAL,
        EVA_COLOR0,
        EVA_COLOR1,
        EVA_TEXCOORD0,
        EVA_TEXCOORD1,
        EVA_TANGENT,
        EVA_BINORMAL,
    }
}
