/*
 * An indestructible tile that loses one stage per hit and, on reaching zero, refills to full
 * health instead of being removed. With CycleOnAnimationClipEnd set, the refill waits for the next
 * clip end on the AnimationActivator while input is blocked and ShouldPlayOpenAnimation is true;
 * otherwise it happens at once. FullCycleForPowerups lets hits not made by the user drop health
 * straight to zero.
 */
using System;
using Game.Components;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.Destructible
{
    internal class CyclingIndestructible : MeshChangingDestructibleItem, IFastAccess
    {
        public bool CycleOnAnimationClipEnd { get; set; } = true;

        public string HitAnimName
        {
            // Zero health gives "reset" while waiting to cycle and an empty name otherwise; any
            // other health gives "hit".
            get { return CurrentHealth == 0 ? ShouldPlayOpenAnimation ? "reset" : "" : "hit"; }
        }

        public bool ShouldPlayOpenAnimation { get; private set; }

        public bool FullCycleForPowerups { get; set; }

        public event Action OnHealthReachedZero;

        private InputBlockScope inputblock;

        private AnimationActivator AnimationActivator => GetComponent<AnimationActivator>();
        private InputHandler inputHandler => World.GetGlobalComponent<InputHandler>();

        #region Engine Methods

        public override void OnStop()
        {
            base.OnStop();
            inputblock?.Dispose();
        }

        #endregion
        #region Public API
        
        public override void TryToDestroy(ClusterProviderType providerType = ClusterProviderType.User)
        {
            if (CurrentHealth > 0)
            {
                if (ShouldHitDownToZeroHP(providerType))
                {
                    // Each assignment refreshes through the setter, so the first mesh is shown,
                    // and the mesh refresh leaves it in place at zero.
                    CurrentHealth = 1;
                    CurrentHealth = 0;
                }
                else
                {
                    CurrentHealth--;
                }
                if (CurrentHealth == 0)
                {
                    OnHealthReachedZero?.Invoke();
                    PrepareForCycle();
                }
            }
            else
            {
                // A hit at zero health clears the flag, so HitAnimName then yields an empty name.
                ShouldPlayOpenAnimation = false;
            }
        }

        private bool ShouldHitDownToZeroHP(ClusterProviderType providerType)
        {
            return FullCycleForPowerups && providerType != ClusterProviderType.User;
        }

        private void PrepareForCycle()
        {
            if (CycleOnAnimationClipEnd)
            {
                ShouldPlayOpenAnimation = true;
                inputblock?.Dispose();
                inputblock = inputHandler.BlockInput(nameof(CyclingIndestructible));
                AnimationActivator.OnClipEnd += OnClipEnd;
            }
            else
            {
                Cycle();
            }
        }
        #endregion
        #region Event Callbacks

        private void OnClipEnd()
        {
            inputblock?.Dispose();
            AnimationActivator.OnClipEnd -= OnClipEnd;
            // Cycle sets health to the mesh count, which refreshes; the explicit refresh after
            // clearing the flag redraws again with the flag off.
            Cycle();
            ShouldPlayOpenAnimation = false;
            RefreshItem();
        }

        #endregion

        private void Cycle() => CurrentHealth = MaximumHealth;
        public override bool IsAlive() => true;
    }
}
