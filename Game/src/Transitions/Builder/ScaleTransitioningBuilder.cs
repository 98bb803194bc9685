/*
 * Collects the settings for a scale transition on one target and attaches a ScaleTransitioning
 * component. Scale is always local here: node values come from LocalScale and there is no
 * reference mode. From and To capture a value when called, while Toward and the Func overloads are
 * read later by the component. Build(ScaleSettings) copies a settings object into the builder and
 * then builds.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public class ScaleTransitioningBuilder : IScaleTransitioningBuilder
    {
        private readonly GameObject target;
        
        /// <summary>
        /// Providers let Toward defer reading the node's LocalScale. The other overloads capture a
        /// fixed vector.
        /// </summary>
        private Func<Vector3> fromValueProvider;
        private Func<Vector3> toValueProvider;
        
        private Time duration = Time.FromSeconds(1.0f);
        private EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic;
        
        
        /// <summary>
        /// Each read attaches a new ScaleTransitioning, because it calls Build.
        /// </summary>
        public ScaleTransitioning AsComponent => Build();
        
        public Task AsCompletionTask => Build().CompletionTask;

        
        public ScaleTransitioningBuilder(GameObject target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            
            // Both ends start at the current local scale, so a transition with no From or To keeps
            // the scale where it was.
            Vector3 currentValue = target.LocalScale;
            
            fromValueProvider = () => currentValue;
            toValueProvider = () => currentValue;
        }
        
        
        public IScaleTransitioningBuilder From(GameObject node)
        {
            // The node's LocalScale is read once here, so later changes to that node are ignored.
            Vector3 value = node.LocalScale;

            fromValueProvider = () => value;
            
            return this;
        }


        public IScaleTransitioningBuilder From(Vector3 value)
        {
            fromValueProvider = () => value;
            
            return this;
        }


        public IScaleTransitioningBuilder From(Func<Vector3> valueProvider)
        {
            fromValueProvider = valueProvider;
            
            return this;
        }


        public IScaleTransitioningBuilder To(GameObject node)
        {
            Vector3 value = node.LocalScale;

            toValueProvider = () => value;
            
            return this;
        }


        public IScaleTransitioningBuilder To(Vector3 value)
        {
            toValueProvider = () => value;
            
            return this;
        }


        public IScaleTransitioningBuilder To(Func<Vector3> valueProvider)
        {
            toValueProvider = valueProvider;
            
            return this;
        }


        public IScaleTransitioningBuilder Toward(GameObject node)
        {
            // The scale is read on every invocation, so changes to the node's scale during the
            // transition move the end point.
            toValueProvider = () => node.LocalScale;
            
            return this;
        }


        public IScaleTransitioningBuilder Duration(Time duration)
        {
            this.duration = duration;
            
            return this;
        }


        public IScaleTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction)
        {
            this.baseFunction = baseFunction;
            
            return this;
        }


        public ScaleTransitioning Build()
        {
            // Every call adds another component. Settings changed after an earlier Build apply
            // only to later builds.
            return target.AddComponent<ScaleTransitioning>(fromValueProvider, toValueProvider, duration, baseFunction);
        }


        /// <summary>
        /// This overwrites From, To, Duration and Ease on this builder, so they persist for any
        /// later Build call. A null settings argument throws NullReferenceException when From is
        /// read.
        /// </summary>
        public ScaleTransitioning Build(ScaleSettings settings)
        {
            From(settings.From);
            To(settings.To);
            Duration(settings.Duration);
            Ease(settings.EaseBaseFunction);
            return Build();
        }
    }
}
