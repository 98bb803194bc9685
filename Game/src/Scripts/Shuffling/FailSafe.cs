/*
 * When the board is stuck and no shuffle is animating, the shuffleable tiles in the safe area are
 * reshuffled with the GameObject's RandomValidShuffle and animated by its IShuffleAnimator, and a
 * started event is raised. If there are no tiles or no changes, a failure event is raised and
 * helping stops. OnStartMoveHelper must run first, because it resolves the tap logic, level and
 * both sibling components that the other members read. A static debug method triggers the same
 * shuffle directly.
 */
using System.Linq;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Scripts.Shuffling.ShuffleMethods;

namespace Game.Scripts.Shuffling
{
    public class FailSafe : MoveHelperBase
    {
        private FreeBlastTapLogic tapLogic = null;
        private Level level = null;

        private IShuffleMethod shuffleMethod = null;
        private IShuffleAnimator shuffleAnimator = null;

        /// <summary>
        /// Throws if read before OnStartMoveHelper has assigned the animator.
        /// </summary>
        public bool IsRunning => this.shuffleAnimator.IsRunning;

        /// <summary>
        /// Once cleared, Help does nothing. CheckMoveHelperConditions does not read this flag, so
        /// it can still report true.
        /// </summary>
        private bool shouldHelp = true;

        protected override void OnStartMoveHelper()
        {
            this.tapLogic = this.World.GetGlobalComponent<FreeBlastTapLogic>();
            this.level = this.World.GetGlobalComponent<Level>();
            // Single() throws unless the GameObject carries exactly one RandomValidShuffle and
            // exactly one IShuffleAnimator.
            this.shuffleMethod = this.GameObject.Components.OfType<RandomValidShuffle>().Single();
            this.shuffleAnimator = this.GameObject.Components.OfType<IShuffleAnimator>().Single();
        }

        protected override void Help()
        {
            if (this.shouldHelp)
            {
                // Where is deferred, so the Shuffleable filter runs again each time the sequence
                // is enumerated, starting with Any.
                var tilesOnBoard = this.level.TilesOnStageInSafeArea.Where(tile => tile.Shuffleable);

                if (tilesOnBoard.Any())
                {
                    var changes = this.shuffleMethod.CollectChanges(tilesOnBoard, null);
                    // An empty change set is handled as a failure, the same as an empty board.
                    if (changes.Count > 0)
                    {
                        this.shuffleAnimator.Shuffle(changes, null);

                        this.World.GetGlobalComponent<EventManager>().OnFailSafeShuffleStarted?.Invoke();
                    }
                    else
                    {
                        this.World.GetGlobalComponent<EventManager>().OnFailsafeShuffleFailed?.Invoke();

                        // A failed shuffle disables the fallback permanently for this instance, so
                        // the failure event fires only once.
                        this.shouldHelp = false;
                    }
                }
                else
                {
                    // An empty board takes the same path: the failure event fires and helping is
                    // disabled.
                    this.World.GetGlobalComponent<EventManager>().OnFailsafeShuffleFailed?.Invoke();

                    this.shouldHelp = false;
                }
            }
        }

        protected override bool CheckMoveHelperConditions()
        {
            // Skips while a shuffle animates, so Help is not re-triggered on a board that is
            // mid-rearrangement.
            return !this.IsRunning && this.tapLogic.IsStuck();
        }

        [Debug(nameof(Level))]
        public static void TestTriggerFailSafeCheat()
        {
            // Reads the private fields of the FailSafe on GameLogic and skips the shouldHelp,
            // IsRunning and empty-result checks that Help applies. ToList evaluates the filter
            // once.
            var failSafe = GameApplication.Instance.World.GetGlobalComponent<GameLogic>().GetComponent<FailSafe>();

            var tiles = failSafe.level.TilesOnStageInSafeArea.Where(tile => tile.Shuffleable).ToList();
            var changes = failSafe.shuffleMethod.CollectChanges(tiles, null);

            failSafe.shuffleAnimator.Shuffle(changes, null);

            GameApplication.Instance.World.GetGlobalComponent<EventManager>().OnFailSafeShuffleStarted?.Invoke();
        }
    }
}
