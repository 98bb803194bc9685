// Stand-in for the Ixtarex engine's Orientation (native engine library absent).
namespace Ixtarex.Engine
{
    public enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
