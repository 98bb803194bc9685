/*
 * Throttles per-frame work. Subclasses put their logic in OnOptimizedUpdate, which runs at most
 * once per Cooldown window taken from GamePerformanceOptionApplier, or every frame if that option
 * is missing.
 */
using System.Runtime.CompilerServices;
using Game.Components;
using Ixtarex.Aspects;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public abstract class OptimizedComponent : Component
    {
        protected float Cooldown;
        private float cooldownResetTime;
        
        private float CurrentTime => World.TotalTime.Milliseconds;
        
        public override void OnStart()
        {
            GamePerformanceOptionApplier optimizer = World.GetGlobalComponent<GamePerformanceOptionApplier>();
            Cooldown = optimizer?.OptimizedComponentUpdateCooldown ?? 0;
            cooldownResetTime = 0;
        }

        public sealed override void OnUpdate()
        {
            if (cooldownResetTime > CurrentTime )
                return;
            
            // Example: with Cooldown 50 at time 200, the next call runs once the time reaches 250.
            cooldownResetTime = CurrentTime + Cooldown;
            OnOptimizedUpdate();
        }

        public abstract void OnOptimizedUpdate();
    }
}
