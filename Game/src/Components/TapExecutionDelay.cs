/*
 * Holds a settable IsDelaying flag, false by default, with no logic.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
    public class TapExecutionDelay : Component
    {
        public bool IsDelaying { get; set; } = false;
    }
}
