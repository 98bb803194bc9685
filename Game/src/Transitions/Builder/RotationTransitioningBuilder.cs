/*
 * Collects the settings for a rotation transition on one target and attaches a
 * RotationTransitioning component that carries them. Start and end rotations are providers. From
 * and To fix a value when called, while Toward and the Func overloads are evaluated later by the
 * component. Node rotations are read through RotationTransitioning.GetRotation using this
 * builder's reference mode. Each Build, AsComponent or AsCompletionTask call attaches a separate
 * component.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public class RotationTransitioningBuilder : IRotationTransitioningBuilder
    {
        private readonly GameObject target;
        private readonly ReferenceMode referenceMode;
        
        /// <summary>
        /// Both ends are providers so that Toward can read the node's rotation later. The fixed
        /// overloads capture a copy in a lambda.
        /// </summary>
        private Func<Quaternion> fromValueProvider;
        private Func<Quaternion> toValueProvider;
        
        private Time duration = Time.FromSeconds(1.0f);
        private EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic;
        
        
        /// <summary>
        /// This calls Build on every read, so each access adds a new rotation component to the
        /// target.
        /// </summary>
        public RotationTransitioning AsComponent => Build();
        
        public Task AsCompletionTask => Build().CompletionTask;

        
        public RotationTransitioningBuilder(GameObject target, ReferenceMode referenceMode)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.referenceMode = referenceMode;
            
            // With no From or To call, both ends are the rotation at construction, and the built
            // transition leaves the rotation unchanged.
            Quaternion currentValue = RotationTransitioning.GetRotation(target, referenceMode);
                
            fromValueProvider = () => currentValue;
            toValueProvider = () => currentValue;
        }
        
        
        public IRotationTransitioningBuilder From(GameObject node)
        {
            // An unknown reference mode makes GetRotation throw NotSupportedException here, when
            // the setter is called.
            Quaternion value = RotationTransitioning.GetRotation(node, referenceMode);

            fromValueProvider = () => value;
            
            return this;
        }


        public IRotationTransitioningBuilder From(Quaternion value)
        {
            fromValueProvider = () => value;
            
            return this;
        }


        public IRotationTransitioningBuilder From(Func<Quaternion> valueProvider)
        {
            fromValueProvider = valueProvider;
            
            return this;
        }


        public IRotationTransitioningBuilder To(GameObject node)
        {
            Quaternion value = RotationTransitioning.GetRotation(node, referenceMode);

            toValueProvider = () => value;
            
            return this;
        }


        public IRotationTransitioningBuilder To(Quaternion value)
        {
            toValueProvider = () => value;
            
            return this;
        }


        public IRotationTransitioningBuilder To(Func<Quaternion> valueProvider)
        {
            toValueProvider = valueProvider;
            
            return this;
        }


        public IRotationTransitioningBuilder Toward(GameObject node)
        {
            // The rotation is re-read on each invocation, so a rotating node drags the end point
            // along with it.
            toValueProvider = () => RotationTransitioning.GetRotation(node, referenceMode);
            
            return this;
        }


        public IRotationTransitioningBuilder Duration(Time duration)
        {
            this.duration = duration;
            
            return this;
        }


        /// <summary>
        /// There is no direction parameter. RotationTransitioning passes only the base function to
        /// its base, so rotations always ease with the InOut default.
        /// </summary>
        public IRotationTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction)
        {
            this.baseFunction = baseFunction;
            
            return this;
        }


        public RotationTransitioning Build()
        {
            // Duration, reference mode and base function are passed in the order the
            // RotationTransitioning constructor declares them.
            return target.AddComponent<RotationTransitioning>(fromValueProvider, toValueProvider, duration, referenceMode, baseFunction);
        }
    }
}
