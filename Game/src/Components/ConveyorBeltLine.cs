/*
 * Engine component registered as Scripts/ConveyorBeltLine, holding one integer Priority that
 * defaults to zero.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    [Component("Scripts/ConveyorBeltLine")]
    class ConveyorBeltLine : Component
    {
        public int Priority { get; set; } = 0;
    }
}
