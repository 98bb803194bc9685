/*
 * Stores the settings for a fog component: near and far distances, a colour for each, and an
 * overall intensity. The defaults run from 25 to 200 units, and the colour fades in from
 * transparent to opaque across that range.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    [Component("Scripts/Fog")]
    public class Fog : Component, IFastAccess
    {
        /// <summary>
        /// Each setter passes its backing field by reference to NotifySet instead of assigning the
        /// value directly.
        /// </summary>
        public float NearDistance { get => nearDistance; set => NotifySet(ref nearDistance, value); }
        public float FarDistance { get => farDistance; set => NotifySet(ref farDistance, value); }
        public Color NearColor { get => nearColor; set => NotifySet(ref nearColor, value); }
        public Color FarColor { get => farColor; set => NotifySet(ref farColor, value); }
        public float Intensity { get => intensity; set => NotifySet(ref intensity, value); }


        private float  nearDistance = 25f;
        private float  farDistance = 200f;
        /// <summary>
        /// Both default colours share the same RGB, and only alpha changes, from 0 at the near
        /// distance to 1 at the far one.
        /// </summary>
        private Color  nearColor   = new Color(0.8f, 0.95f, 1f, 0.0f);
        private Color  farColor    = new Color(0.8f, 0.95f, 1f, 1f);
        private float  intensity   = 1.0f;
	}
}
