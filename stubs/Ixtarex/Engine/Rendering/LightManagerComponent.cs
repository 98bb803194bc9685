// Stand-in for the Ixtarex engine's LightManagerComponent (native engine library absent).
namespace Ixtarex.Engine
{
    public class LightManagerComponent : ComponentSystem
    {
    }
}
