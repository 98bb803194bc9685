/*
 * Drives a tile's destruction through named animation clips: health counts the idle clips, and
 * each health change picks a clip, blocks input while it plays, then settles on an idle clip or
 * removes the tile. Base health writes call RefreshItem, which does nothing until the level
 * transition event sets levelStarted, or while health is negative. The clip's end arrives through
 * a one-shot OnClipEnd subscription that also releases the input block. OnHealthReachedZero fires
 * as the zero-health clip starts, before the tile is discarded.
 */
using System;
using System.Collections.Generic;
using Game.Components;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Destructible
{
    public class AnimChangingDestructibleItem : DestructibleItem, IFastAccess
    {
        public string DestroyAnim { get; set; } = "destroy";

        public List<string> IdleAnims { get; set; }

        public List<string> ChangingAnims { get; set; }

        public List<string> HealingAnims { get; set; }

        public int AbsoluteMaxHealth { get; set; }

        public Action OnHealthReachedZero;

        protected bool IsHealing;
        /// <summary>
        /// Held from the start of a changing clip until its end or failure, and disposed on stop so
        /// input is not left blocked.
        /// </summary>
        private InputBlockScope inputblock;

        private bool levelStarted;

        private AnimationActivator AnimationActivator => GetComponent<AnimationActivator>();
        private InputHandler InputHandler => World.GetGlobalComponent<InputHandler>();
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();
        private Level Level => World.GetGlobalComponent<Level>();
        private Tile Tile => GetComponent<Tile>();
        private CustomTileFlyerCreator FlyerCreator => GetComponent<CustomTileFlyerCreator>();

        private bool CanRefreshItem => levelStarted && CurrentHealth >= 0;

        /// <summary>
        /// With three IdleAnims, full health is 3 and health 2 idles on IdleAnims[1].
        /// </summary>
        public override int MaximumHealth => IdleAnims?.Count ?? 0;

        #region Engine Methods

        public override void OnStart()
        {
            base.OnStart();
            EventManager.OnLevelTransitionFinished += OnLevelTransitionFinished;
        }

        public override void OnStop()
        {
            base.OnStop();
            EventManager.OnLevelTransitionFinished -= OnLevelTransitionFinished;
            inputblock?.Dispose();
        }

        #endregion
        #region Event Callbacks

        private void OnLevelTransitionFinished()
        {
            levelStarted = true;
        }

        #endregion
        #region Public API

        protected override void RefreshItem()
        {
            if (CanRefreshItem)
            {
                var changingAnim = GetChangingAnim();
                // At zero health the destroy clip is chosen, and the tile stops reacting to taps,
                // explosions, replacement and shuffles before it plays.
                if (changingAnim == DestroyAnim)
                {
                    MakeItemUntouchable();
                }

                IsHealing = !IsHealing && IsHealing;
                // A clip that is already playing is not restarted, and input is not blocked again.
                if (AnimationActivator.Animator.CurrentClipName != changingAnim)
                {
                    inputblock?.Dispose();
                    // Any earlier block is disposed first, so only one scope is held at a time.
                    inputblock = InputHandler.BlockInput(nameof(AnimChangingDestructibleItem));
                    if (CurrentHealth == 0)
                    {
                        OnHealthReachedZero?.Invoke();
                    }
                    PlayChangingAnim(changingAnim);
                }
            }
        }

        private void OnChangingAnimClipEnd()
        {
            AnimationActivator.OnClipEnd -= OnChangingAnimClipEnd;
            // Health at or below zero ends in removal; otherwise, for example, health 2 returns to
            // IdleAnims[1].
            if (CurrentHealth <= 0)
            {
                DestroyItem();
            }
            else
            {
                PlayIdleAnim();
            }
            inputblock?.Dispose();
        }

        public string GetChangingAnim()
        {
            if (CurrentHealth == 0)
            {
                return DestroyAnim;
            }
            if (IsHealing)
            {
                return HealingAnims[CurrentHealth - 2];
            }
            // The lists are indexed by health minus one, so health 2 picks ChangingAnims[1].
            return ChangingAnims[CurrentHealth - 1];
        }

        #endregion
        #region Private API

        private void PlayChangingAnim(string changingAnim)
        {
            AnimationActivator.OnClipEnd += OnChangingAnimClipEnd;
            // If the clip is not in the activation table, nothing is triggered, so the
            // subscription and input block are dropped at once instead of waiting for a clip end.
            if (AnimationActivator.ActivationTable?.ContainsKey(changingAnim) ?? false)
            {
                AnimationActivator.TriggerEvent(changingAnim, 0f);
            }
            else
            {
                AnimationActivator.OnClipEnd -= OnChangingAnimClipEnd;
                inputblock?.Dispose();
            }
        }

        private void PlayIdleAnim()
        {
            AnimationActivator.IdleClipName = IdleAnims[CurrentHealth - 1];
            AnimationActivator.PlayIdleClip();
        }

        private void DestroyItem()
        {
            // Skipped if the tile's object is already disposed; otherwise the flyer and container
            // contents are released before the tile is discarded.
            if (!Tile.GameObject.IsDisposed())
            {
                FlyerCreator?.CreateCustomFlyer();
                ReleaseContent();
                Level.SilentDiscardTile(Tile);
            }
        }

        private void ReleaseContent()
        {
            var container = GetComponent<Container>();
            container?.ReleaseContent();
        }

        private void MakeItemUntouchable()
        {
            Tile.IsTappable = false;
            Tile.IsSensitive = false;
            Tile.Explodable = false;
            Tile.IsReplaceable = false;
            Tile.Shuffleable = false;
        }

        #endregion

        /// <summary>
        /// Always alive, so the base TryToDestroy keeps lowering health past zero, and
        /// CanRefreshItem ignores the negative values.
        /// </summary>
        public override bool IsAlive() => true;
    }
}
