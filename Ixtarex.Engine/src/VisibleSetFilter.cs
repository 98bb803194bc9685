/*
 * Declares a Component subclass that adds no fields, properties or methods.
 */
namespace Ixtarex.Engine
{
    [Component("Graphics/Visibility/Filter", false)]
    public class VisibleSetFilter : Component
    {

    }
}
