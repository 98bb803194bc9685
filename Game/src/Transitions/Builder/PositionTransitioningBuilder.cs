/*
 * Collects the settings for a position transition on one target and attaches a
 * PositionTransitioning component that carries them. Both end points are held as providers, so
 * each one is either a value fixed when the setter runs or, through Toward and the Func overloads,
 * a value read whenever the provider is invoked. Setters return the builder for chaining, and
 * Build, AsComponent and AsCompletionTask each attach a new component built from whatever has been
 * set so far.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public class PositionTransitioningBuilder : IPositionTransitioningBuilder
    {
        private readonly GameObject target;
        private readonly ReferenceMode referenceMode;
        
        /// <summary>
        /// Each end is held as a provider rather than a value so that Toward can defer its read.
        /// The value overloads wrap a fixed vector in a lambda.
        /// </summary>
        private Func<Vector3> fromValueProvider;
        private Func<Vector3> toValueProvider;
        
        private Time duration = Time.FromSeconds(1.0f);
        private EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic;
        private EaseHelper.Direction direction = EaseHelper.Direction.InOut;
        
        
        /// <summary>
        /// Each read calls Build and attaches another component, so read it once and keep the
        /// result.
        /// </summary>
        public PositionTransitioning AsComponent => Build();
        
        /// <summary>
        /// This also calls Build, so reading it after AsComponent starts a second transition on the
        /// same target.
        /// </summary>
        public Task AsCompletionTask => Build().CompletionTask;

        
        public PositionTransitioningBuilder(GameObject target, ReferenceMode referenceMode)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.referenceMode = referenceMode;
            
            // Until From or To is called, both ends equal the position at construction, so a bare
            // Build holds the target in place for the whole duration.
            Vector3 currentValue = PositionTransitioning.GetPosition(target, referenceMode);
                
            fromValueProvider = () => currentValue;
            toValueProvider = () => currentValue;
        }
        
        
        public IPositionTransitioningBuilder From(GameObject node)
        {
            // The node's position is read now, in this builder's reference mode, so later moves of
            // the node do not change the transition.
            Vector3 value = PositionTransitioning.GetPosition(node, referenceMode);

            fromValueProvider = () => value;
            
            return this;
        }


        public IPositionTransitioningBuilder From(Vector3 value)
        {
            fromValueProvider = () => value;
            
            return this;
        }


        public IPositionTransitioningBuilder From(Func<Vector3> valueProvider)
        {
            // The provider is stored as given and is only called later by the component, not here.
            fromValueProvider = valueProvider;
            
            return this;
        }


        public IPositionTransitioningBuilder To(GameObject node)
        {
            Vector3 value = PositionTransitioning.GetPosition(node, referenceMode);

            toValueProvider = () => value;
            
            return this;
        }


        public IPositionTransitioningBuilder To(Vector3 value)
        {
            toValueProvider = () => value;
            
            return this;
        }


        public IPositionTransitioningBuilder To(Func<Vector3> valueProvider)
        {
            toValueProvider = valueProvider;
            
            return this;
        }


        public IPositionTransitioningBuilder Toward(GameObject node)
        {
            // Unlike To(GameObject), the position is read each time the provider runs, so the
            // transition follows a node that keeps moving.
            toValueProvider = () => PositionTransitioning.GetPosition(node, referenceMode);
            
            return this;
        }


        public IPositionTransitioningBuilder Duration(Time duration)
        {
            this.duration = duration;
            
            return this;
        }


        /// <summary>
        /// Only the position builder accepts an ease direction. Omitting it resets the direction to
        /// InOut.
        /// </summary>
        public IPositionTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction, EaseHelper.Direction direction = EaseHelper.Direction.InOut)
        {
            this.baseFunction = baseFunction;
            this.direction = direction;
            
            return this;
        }


        public PositionTransitioning Build()
        {
            // The builder is not consumed, so calling this again attaches another component that
            // reflects any setters called in between.
            return target.AddComponent<PositionTransitioning>(fromValueProvider, toValueProvider, duration, referenceMode, baseFunction, direction);
        }
    }
}
