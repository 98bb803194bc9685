/*
 * Receives pointer-down events for a GameObject and says whether the click passes through.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    internal interface IPointerDownHandler
    {
        void OnPointerDown();
        GameObject GameObject { get; }
        bool IsClickThrough { get; }
    }
}
