/*
 * A keyframe with Bezier control points and an interpolation mode that defaults to
 * AutomaticTangents, which Track.EvaluateKeyframes evaluates as cubic. Its constructors never mark
 * it as a clip.
 */
namespace Ixtarex.Engine
{
    public class KeyframeInterpolable : Keyframe
    {
        /// <summary>
        /// Track uses these as absolute (time, value) control points, not as offsets.
        /// </summary>
        public Vector2 InTangent;
        public Vector2 OutTangent;
        public KeyframeInterpolationMode InterpolationMode
        {
            get { return interpolationMode; }
            set
            {
                interpolationMode = value;
            }
        }

        protected KeyframeInterpolationMode interpolationMode = KeyframeInterpolationMode.AutomaticTangents;

        public KeyframeInterpolable(Track track, float timeBegin, object value) : base(track, timeBegin, value, false) { }
        public KeyframeInterpolable(KeyframeInterpolable keyframe) : base(keyframe)
        {
            InTangent = keyframe.InTangent;
            OutTangent = keyframe.OutTangent;
            interpolationMode = keyframe.interpolationMode;
        }
    }
}
