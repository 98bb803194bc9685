/*
 * Runs a timed activate state on a destructible item. When started, it blocks player input. After
 * ActivateStateDuration it tries to destroy the item and releases the input block, and separately,
 * after ShuffleDelay, it triggers a shuffle. The two delays are independent, so the shuffle can
 * run before or after the block lifts. TryStartActivateState only proceeds when the item has
 * exactly 2 health left.
 */
using Game.Components;
using Game.Scripts.Destructible;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using static Ixtarex.Engine.Component;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/MagicBookActivateStateController")]
    public class MagicBookActivateStateController : Component, IFastAccess
    {
        public DestructibleItem DestructibleItem { get; set; }
        public ShuffleController ShuffleController { get; set; }
        public Time ActivateStateDuration { get; set; }
        public Time ShuffleDelay { get; set; }
        InputBlockScope inputblock;
        InputHandler InputHandler => World.GetGlobalComponent<InputHandler>();
        /// <summary>
        /// True only when health is exactly 2; at 3 or 1, TryStartActivateState does nothing.
        /// </summary>
        bool IsBeforeActivateState => DestructibleItem.CurrentHealth == 2;

        public override void OnStop() => FreeInput();

        [Exposed]
        public void TryStartActivateState()
        {
            if (IsBeforeActivateState)
            {
                StartActivateState();
            }
        }

        [Exposed]
        public void StartActivateState()
        {
            // When the item or the shuffle controller is unset, everything is skipped, including
            // the input block, so no timers are scheduled.
            if (Validate())
            {
                BlockInput();
                ScheduleAction(TryToDestroy, ActivateStateDuration);
                ScheduleAction(FreeInput, ActivateStateDuration);
                ScheduleAction(ShuffleController.Shuffle, ShuffleDelay);
            }
        }

        bool Validate()
        {
            Validator validator = new Validator
            {
                FileName = "TagNameController",
                ValidateTargets = new NullValidateTarget[]
                {
                    new NullValidateTarget { Target = DestructibleItem, TargetName = nameof(DestructibleItem) },
                    new NullValidateTarget { Target = ShuffleController, TargetName = nameof(ShuffleController) }
                }
            };
            return validator.ValidateAndLogAssert();
        }

        void BlockInput()
        {
            // Appending the hash code gives each controller instance its own scope id when it
            // requests a block.
            string scopeId = $"MagicBookActivateStateController{GetHashCode()}";
            inputblock = InputHandler.BlockInput(scopeId);
        }

        void FreeInput()
        {
            // Also called from OnStop, so a stopped object does not leave input blocked; the
            // null-conditional covers stops that happen before any block was taken.
            inputblock?.Dispose();
        }

        void ScheduleAction(Action action, Time delay) => DelayedAction.AddComponent(GameObject, delay, action);
        void TryToDestroy() => DestructibleItem.TryToDestroy(ClusterProviderType.User);

    }
}
