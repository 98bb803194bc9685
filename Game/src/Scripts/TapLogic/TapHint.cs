/*
 * Shows and hides a board hint on a timer. Help shows it once HelperRepeatInterval has passed
 * since the last switch, and hides it after HelperStayPeriod. Highlight start and end events move
 * the switch time to now, which delays the next toggle. The hint targets the first powerup combo
 * cluster if there is one, otherwise the largest valid cluster with at least one tile that is not
 * tied up.
 */
using System.Linq;
using Game.BoardEffects;
using Game.Components;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TapLogic
{
    public class TapHint : MoveHelperBase, IPausable
    {
        private GameSettings gameSettings;
        private Level level;
        private Clusterizer clusterizer;
        private FreeBlastTapLogic tapLogic;
        private BoardEffectManager boardEffectManager;
        /// <summary>
        /// Time of the last show, hide or reset; both intervals are measured from it.
        /// </summary>
        private Time lastHintSwitchTime;

        /// <summary>
        /// Tracks the toggle state, which can be true even when no tiles were shown.
        /// </summary>
        private bool hintShown = false;

        protected override void OnStartMoveHelper()
        {
            boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
            gameSettings = World.GetGlobalComponent<GameSettings>();
            level = World.GetGlobalComponent<Level>();
            clusterizer = World.GetGlobalComponent<Clusterizer>();
            tapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();

            // Starting the clock here means the first hint waits a full repeat interval.
            lastHintSwitchTime = World.TotalTime;

            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileHighlighted += ResetHint;
            eventManager.OnHighlightEnded += ResetHint;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileHighlighted -= ResetHint;
            eventManager.OnHighlightEnded -= ResetHint;
        }

        /// <summary>
        /// Matches the event signature that passes a Tile; the tile itself is ignored.
        /// </summary>
        private void ResetHint(Tile tile)
        {
            ResetHint();
        }

        private void ResetHint()
        {
            lastHintSwitchTime = World.TotalTime;
        }

        protected override void Help()
        {
            // && binds tighter than ||, so this reads: hidden and show time due, or shown and hide
            // time due. With interval 5s and stay 2s, the hint appears 5s after a switch and
            // disappears 2s later.
            if (!hintShown && IsTimeToShowHint() || (hintShown && IsTimeToHideHint()))
            {
                hintShown = !hintShown;

                // Update the time after toggling so we have a hint on/off pair
                lastHintSwitchTime = World.TotalTime;

                if (hintShown == true)
                {
                    // When stuck, hintShown still becomes true but nothing is shown; the next
                    // toggle still calls HideHint.
                    if (!tapLogic.IsStuck())
                    {
                        var nonEmptyClusters =
                            clusterizer.AllClusters.Values
                                .Where(element => element.Any())
                                .Where(cluster => clusterizer.IsValidSelectionCluster(cluster));

                        Cluster clusterToShow;
                        // don't search for the biggest powerup combinator cluster just take the first one
                        if (clusterizer.PowerupComboClusters.Any())
                        {
                            clusterToShow = clusterizer.PowerupComboClusters.First();
                        }
                        else
                        {
                            // Clusters made only of tied-up tiles are skipped. MaxByOrDefault
                            // picks the one with most elements, or null when none remain.
                            var eligibleClusters = nonEmptyClusters.Where(cluster =>
                                cluster.Any(clusterElement => !clusterElement.Tile.IsTiedUp));
                            clusterToShow = eligibleClusters.MaxByOrDefault(cluster => cluster.Count());
                        }

                        if (clusterToShow != null)
                        {
                            // Powerup and combinator clusters hint only their first tile; other
                            // clusters hint their highlighted tiles.
                            var hintTiles = clusterToShow.ProviderType == ClusterProviderType.Powerup || clusterToShow.ProviderType == ClusterProviderType.PowerupCombinator
                                ? new[] { clusterToShow.FirstTile }
                                : clusterToShow.HighlightedTilesInCluster.ToArray();
                            // Tiles whose GameObject is inactive are left out of the hint.
                            boardEffectManager.ShowHint(hintTiles.Where(tile => tile.GameObject.Active).ToList());
                        }
                    }
                }
                else
                {
                    boardEffectManager.HideHint();
                }
            }
        }

        /// <summary>
        /// Adds no conditions beyond the shared idle-board checks.
        /// </summary>
        protected override bool CheckMoveHelperConditions() => true;

        private bool IsTimeToShowHint()
        {
            return World.TotalTime - lastHintSwitchTime >= gameSettings.HelperRepeatInterval;
        }

        private bool IsTimeToHideHint()
        {
            return World.TotalTime - lastHintSwitchTime >= gameSettings.HelperStayPeriod;
        }
    }
}
