/*
 * Animates a game object's local scale by linear interpolation between two provider-supplied
 * vectors. There is no reference mode.
 */
using System;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions
{
    [Component("Transitions/Scale")]
    public class ScaleTransitioning : Transitioning<Vector3>
    {
        public ScaleTransitioning(Func<Vector3> fromValueProvider, Func<Vector3> toValueProvider, Time duration, EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic) : base(fromValueProvider, toValueProvider, duration, baseFunction)
        {
        }


        /// <summary>
        /// The ratio is clamped to 0..1 upstream, so for example from (1,1,1) to (2,2,2) at 0.25
        /// gives (1.25,1.25,1.25).
        /// </summary>
        protected sealed override Vector3 Interpolate(Vector3 fromValue, Vector3 toValue, float ratio)
        {
            return Vector3.Lerp(fromValue, toValue, ratio);
        }


        protected sealed override void UpdateValue(Vector3 value)
        {
            GameObject.LocalScale = value;
        }
    }
}
