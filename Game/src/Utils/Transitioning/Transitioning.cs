/*
 * Holds a current value that moves toward a target through repeated Update calls. Setting Current
 * or Target to a different non-null value marks the transition active. Update then either ends it,
 * once Current equals the target under EqualityComparer, or asks the subclass for the next Current
 * from the elapsed time. Subclasses can supply their own comparer by overriding EqualityComparer.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public abstract class Transitioning<TValue> : ITransitioning<TValue>, ITransitioning
    {
        private static readonly Lazy<IEqualityComparer<TValue>> defaultEqualityComparer =
            new Lazy<IEqualityComparer<TValue>>(() => EqualityComparer<TValue>.Default);

        private TValue target;

        public TValue Target
        {
            get { return target; }
            set
            {
                // For value types, value != null is always true. Assigning an equal value changes
                // nothing and does not clear IsTransitioning.
                if (value != null && !EqualityComparer.Equals(target, value))
                {
                    target = value;
                    IsTransitioning = true;
                }
            }
        }

        private TValue current;
        protected abstract TValue GetCurrentValue(TValue current, TValue target, Time deltaTime);

        public TValue Current
        {
            get { return current; }
            set
            {
                if (value != null && !EqualityComparer.Equals(current, value))
                {
                    current = value;
                    IsTransitioning = true;
                }
            }
        }

        protected virtual IEqualityComparer<TValue> EqualityComparer => defaultEqualityComparer.Value;

        public bool IsTransitioning { get; private set; }

        public Transitioning(TValue current = default)
        {
            // Both start at the given value. If it differs from default the flag is set, and the
            // first Update clears it because Current already equals the target.
            Target = current;
            Current = current;
        }

        public void Update(Time deltaTime)
        {
            if (IsTransitioning)
            {
                // Completion is detected one Update after Current reaches the target, since the
                // step that lands on it leaves the flag set.
                if (EqualityComparer.Equals(Current, target))
                {
                    IsTransitioning = false;
                }
                else
                {
                    Current = GetCurrentValue(Current, Target, deltaTime);
                }
            }
        }
    }
}
