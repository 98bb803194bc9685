/*
 * Activates with an onFulfilled callback, and can be deactivated again.
 */
using System;

namespace Game.Tutorials
{
    public interface ITutorialCondition
    {
        void Activate(Action onFulfilled);
        void Deactivate();
    }
}
