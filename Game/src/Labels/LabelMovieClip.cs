/*
 * A label part that shows a movie clip of a chosen type, with the inherited offset and a scale
 * that starts at one on both axes.
 */
using Ixtarex.Engine;

namespace Game.Labels
{
    [Component("Labels/Label movie clip", false)]

    public class LabelMovieClip : LabelElement
    {
        private MovieClipType movieClipType;
        public MovieClipType MovieClipType
        {
            get => movieClipType;
            set => NotifySet(ref movieClipType, value);
        }

        private Vector2 scale = Vector2.One;
        public Vector2 Scale
        {
            get => scale;
            set => NotifySet(ref scale, value);
        }
    }
}
