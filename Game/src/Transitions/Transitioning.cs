/*
 * Base component for timed transitions. OnStart records the world time. Each OnUpdate turns the
 * elapsed time into an eased ratio, clamps it to 0..1 and hands it to the subclass. Once the
 * duration is reached, it completes the task, raises OnCompleted and removes itself from its
 * object. The generic layer calls both value providers on every update, interpolates between them
 * and writes the result, so providers that read live state keep moving the ends. Destroying the
 * component before completion cancels the task.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions
{
    public abstract class Transitioning : Component
    {
        public const EaseHelper.BaseFunction defaultBaseFunction = EaseHelper.BaseFunction.Quadratic;
        public const EaseHelper.Direction defaultDirection = EaseHelper.Direction.InOut;


        public event EventHandler OnCompleted;
        
        
        public Time Duration { get; }
        
        public Time? StartTime { get; private set; }

        public Task CompletionTask => completionSource.Task;

        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline inside OnUpdate
        /// when the result is set.
        /// </summary>
        private readonly TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly EaseHelper easeHelper;
        
        
        protected Transitioning(Time duration, EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic, EaseHelper.Direction direction = EaseHelper.Direction.InOut)
        {
            this.easeHelper = new EaseHelper(baseFunction, direction);
            
            this.Duration = duration;
        }


        /// <summary>
        /// Each access returns a new builder, so there is no shared builder state.
        /// </summary>
        public static Builder.IBaseTransitioningBuilder Builder => new Builder.BaseTransitioningBuilder();
        

        public sealed override void OnStart()
        {
            // Timing starts from the first OnStart, not from construction. Until then StartTime is
            // null and OnUpdate does nothing.
            StartTime = World.TotalTime;
        }


        protected override void OnDestroy()
        {
            // The Try form matters: if the component is destroyed after completing, the task
            // already holds its result and is left unchanged.
            completionSource.TrySetCanceled();
        }


        public sealed override void OnUpdate()
        {
            if (StartTime != null)
            {
                Time runTime = World.TotalTime - StartTime.Value;

                bool completed = false;
                
                // Elapsed time is capped at Duration. With a 1000 ms duration, a frame at 1030 ms
                // is evaluated at 1000 ms, so the last write lands on the end of the curve. A zero
                // duration completes on the first update.
                if (runTime >= Duration)
                {
                    completed = true;
                    runTime = Duration;
                }
                
                // Elapsed and total milliseconds are passed to the ease helper with a 0 to 1
                // range. Clamp01 then keeps the ratio within 0..1 even where the curve would leave
                // it.
                float ratio = (float) easeHelper.Interpolate(runTime.Milliseconds, 0.0, 1.0, Duration.Milliseconds);

                UpdateTransitioning(GameMath.Clamp01(ratio));

                if (completed)
                {
                    // The task is completed before the event is raised and the component removed,
                    // so awaiters and handlers see the final value already written.
                    completionSource.TrySetResult(true);
                    OnCompleted?.Invoke(this, EventArgs.Empty);

                    GameObject.RemoveComponent(this);
                }
            }
        }


        protected abstract void UpdateTransitioning(float ratio);
    }
    
    
    public abstract class Transitioning<TValue> : Transitioning
    {
        private readonly Func<TValue> fromValueProvider;
        
        private readonly Func<TValue> toValueProvider;
        

        protected Transitioning(Func<TValue> fromValueProvider, Func<TValue> toValueProvider, Time duration, EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic, EaseHelper.Direction direction = EaseHelper.Direction.InOut) :
            base(duration, baseFunction, direction)
        {
            // Null providers are rejected when the component is constructed, not later during an
            // update.
            this.fromValueProvider = fromValueProvider ?? throw new ArgumentNullException(nameof(fromValueProvider));
            this.toValueProvider = toValueProvider ?? throw new ArgumentNullException(nameof(toValueProvider));
        }


        /// <summary>
        /// Both providers are called on every update, so a live provider shifts its end point
        /// mid-transition, while a captured value stays fixed.
        /// </summary>
        protected sealed override void UpdateTransitioning(float ratio)
        {
            TValue fromValue = fromValueProvider();
            TValue toValue = toValueProvider();
            
            TValue currentValue = Interpolate(fromValue, toValue, ratio);
            
            UpdateValue(currentValue);
        }


        protected abstract TValue Interpolate(TValue fromValue, TValue toValue, float ratio);
        

        protected abstract void UpdateValue(TValue currentValue);
    }
}
