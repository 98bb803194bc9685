/*
 * Component with no members; only its presence on an object can matter.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    public class DontMakeItClickable : Component
    {
    }
}
