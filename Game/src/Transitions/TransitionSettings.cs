/*
 * Plain settings holders for transitions. Each holds an ease choice and a duration, and some also
 * hold explicit end values or end nodes. Position settings default to Back easing in direction In,
 * and scale settings default to Quadratic. Every class defaults to a one-second duration.
 */
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions
{
    public class AbsoluteNodePositionSettings : RelativePositionSettings
    {
        public GameObject FromNode { get; set; }
        
        public GameObject ToNode { get; set; }
    }


    public class AbsoluteNodeScaleSettings : RelativeScaleSettings
    {
        public GameObject FromNode { get; set; }
        
        public GameObject ToNode { get; set; }
    }
    

    public class RelativePositionSettings
    {
        public EaseHelper.BaseFunction EaseBaseFunction { get; set; } = EaseHelper.BaseFunction.Back;
        
        public EaseHelper.Direction EaseDirection { get; set; } = EaseHelper.Direction.In;
        
        public Time Duration { get; set; } = Time.FromSeconds(1.0f);
    }


    public class RelativeScaleSettings
    {
        public EaseHelper.BaseFunction EaseBaseFunction { get; set; } = EaseHelper.BaseFunction.Quadratic;
        
        public Time Duration { get; set; } = Time.FromSeconds(1.0f);
    }


    public class ScaleSettings : RelativeScaleSettings
    {
        /// <summary>
        /// Both ends default to unit scale, so an untouched ScaleSettings passed to
        /// ScaleTransitioningBuilder.Build sets the scale to one and holds it there.
        /// </summary>
        public Vector3 From { get; set; } = Vector3.One;
        
        public Vector3 To { get; set; } = Vector3.One;
    }
}
