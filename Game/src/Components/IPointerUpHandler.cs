/*
 * Receives pointer-up events for the GameObject it exposes.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    internal interface IPointerUpHandler
    {
        void OnPointerUp();
        GameObject GameObject { get; }
    }
}
