/*
 * Each update passes the current value, the target and a weight computed from the time step to a
 * caller-supplied blend function. The XyzColor variant blends with XyzColor.Mix and compares with
 * a tolerance, so a transition that approaches the target can still end.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public class WeightedTransitioning<TValue>: Transitioning<TValue>
    {
        private readonly Func<TValue, TValue, float, TValue> weightFunction;
        private readonly IEqualityComparer<TValue> equalityComparer;

        public float Strength { get; set; } = 0.5f;
        public Time Duration { get; set; } = Time.FromSeconds(0.3f);

        protected override IEqualityComparer<TValue> EqualityComparer => equalityComparer ?? base.EqualityComparer;

        public WeightedTransitioning(Func<TValue, TValue, float, TValue> weightFunction,
            IEqualityComparer<TValue> equalityComparer,
            TValue current = default):
            base(current)
        {
            this.weightFunction = weightFunction;
            // While the base constructor assigns the initial Target and Current, this field is
            // still null, so those assignments use the default comparer.
            this.equalityComparer = equalityComparer;
        }

        protected override TValue GetCurrentValue(TValue current, TValue target, Time deltaTime) =>
            weightFunction(current, target, CalculateWeight(deltaTime));

        private float CalculateWeight(Time deltaTime)
        {
            // The weight compounds over time. For example, with Strength 0.5, Duration 0.3 s and a
            // 0.15 s step, the weight is 1 - 0.5^0.5 ≈ 0.293. Two such steps leave 0.707 × 0.707 =
            // 0.5 of the gap for a linear blend, the same as one 0.3 s step.
            return 1 - GameMath.Pow(1 - Strength, deltaTime.Seconds / Duration.Seconds);
        }
    }

    public class WeightedTransitioningXyzColor: WeightedTransitioning<XyzColor>
    {
        public WeightedTransitioningXyzColor(XyzColor current = default):
            base(XyzColor.Mix, new XyzColorEqualityComparer(), current)
        {}
    }
}
