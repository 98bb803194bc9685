// Stand-in for the Ixtarex engine's IColor (native engine library absent).
namespace Ixtarex.Engine
{
    public interface IColor
    {
    }
}
