/*
 * Registers an empty component type with no fields or behaviour of its own.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    [Component("Components/AutomationCheat", false)]
    class AutomationCheat : Component
    {
    }
}
