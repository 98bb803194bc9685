/*
 * Base for label parts, giving each a 2D offset whose changes are reported through NotifySet.
 */
using Ixtarex.Engine;

namespace Game.Labels
{
    public abstract class LabelElement : Component
    {
        private Vector2 offset;
        public Vector2 Offset
        {
            get => offset;
            set => NotifySet(ref offset, value);
        }
    }
}
