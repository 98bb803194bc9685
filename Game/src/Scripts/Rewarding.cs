/*
 * Maps the number of balls in a chained cluster to a chain-length reward from
 * TileConnectionDataTable. Each frame it previews that reward by shifting the texture offset of
 * the balls in every unique cluster. When the user collects a cluster, it spawns the reward tile
 * in place of the cluster's first tile. OnStart caches the global components and subscribes to
 * cluster collection, and OnStop unsubscribes, so updating and spawning depend on OnStart having
 * run. A separate query picks a character encouragement text and tier from configurable
 * chain-length thresholds.
 */
using Game.Online;
using Game.Scripts.Events;
using Game.Tutorials;

namespace Game.Scripts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Characters;
    using System.ComponentModel;
    using DataTables;
    using Ixtarex.Engine;
    using Scripts.Powerups;
    using Scripts.TapLogic;
using Game.Tracking;

    public class Rewarding : Ixtarex.Engine.Component
    {
        private Clusterizer clusterizer = null;
        private TileConnectionDataTable tileConnectionDataTable = null;
        private ItemDataTable itemDataTable = null;
        private Level level;

        /// <summary>
        /// Thresholds default to int.MaxValue, so an unset tier is never reached. They are tested
        /// from Tier4 down, so they should rise from Tier1 to Tier4.
        /// </summary>
        [Category("Config")] public int ChainLengthTier1 { get; set; } = int.MaxValue;
        public int ChainLengthTier2 { get; set; } = int.MaxValue;
        public int ChainLengthTier3 { get; set; } = int.MaxValue;
        public int ChainLengthTier4 { get; set; } = int.MaxValue;

        public override void OnStart()
        {
            base.OnStart();
            this.clusterizer = World.GetGlobalComponent<Clusterizer>();
            this.tileConnectionDataTable = World.GetGlobalComponent<TileConnectionDataTable>();
            this.itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            this.level = World.GetGlobalComponent<Level>();

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected += ClusterCollected;
        }

        public override void OnStop()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= this.ClusterCollected;
        }

        public override void OnUpdate()
        {
            foreach (var uniqueBallCluster in this.clusterizer.UniqueBallClusters)
            {
                // Offset 0 is used when no reward applies or the reward name matches none of the
                // cases below.
                var index = 0f;
                var rewardOption = this.GetChainRewardForTiles(uniqueBallCluster.TilesInCluster);
                if (rewardOption != null)
                {
                    switch (rewardOption.Reward)
                    {
                        case "PowerupRocket":
                            index = 0.190429f;
                            break;
                        case "PowerupBomb":
                            index = 0.380859f;
                            break;
                        case "PowerupDiscoBall":
                            index = 0.571289f;
                            break;
                     }
                }

                foreach (Tile tile in uniqueBallCluster.TilesInCluster.Where(t => t.IsBall))
                {
                    // A protected ball gets offset 0, and index keeps that value for the balls
                    // after it in the same cluster.
                    if (tile.IsProtected)
                    {
                        index = 0;
                    }
                    tile.SetTexOffsetY(index);
                }
            }
        }

        /// <summary>
        /// Count how many tiles could be rewardable given a chained list of tiles
        /// </summary>
        /// <param name="tiles">All tiles chained together consecutively</param>
        /// <returns>The count of tiles that would be rewardable(used)</returns>
        public static int CountRewardableTiles(IEnumerable<Tile> tiles)
        {
            if (tiles == null || !tiles.Any())
            {
                return 0;
            }

            // All is true on an empty sequence, so a chain with no balls also returns 0. Otherwise
            // every ball counts, tied-up ones included: 5 balls with 2 tied up gives 5.
            if (tiles.Where(t => t.IsBall).All(t => t.IsTiedUp))
            {
                return 0;
            }

            return tiles.Count(tile => tile.IsBall);
        }

        public ChainLengthReward GetChainRewardForTiles(IEnumerable<Tile> tiles)
        {
            var tileCount = CountRewardableTiles(tiles);
            return this.GetChainRewardAtLength(tileCount);
        }

        public ChainLengthReward GetChainRewardAtLength(int chainLength)
        {
            ChainLengthReward reward = null;
            // Takes the last entry whose ChainLength does not exceed chainLength, which is the
            // highest tier reached if the table is sorted ascending. For example, entries at 5, 7
            // and 9 with a length of 8 give the entry for 7. A length below the first entry gives
            // -1 and a null reward.
            var rewardIndex =
                this.tileConnectionDataTable.ChainLengthRewardData.FindLastIndex(x => x.ChainLength <= chainLength);

            if (rewardIndex >= 0)
            {
                reward = this.tileConnectionDataTable.ChainLengthRewardData[rewardIndex];
            }

            return reward;
        }

        public (string, int) GetEncourageTextAndTierAtLength(int chainLength)
        {
            CharacterManager characterManager = this.World.GetGlobalComponent<CharacterManager>();
            // The highest threshold met wins, giving tier 3 down to 0. (null, -1) means there is
            // no character or no threshold was reached.
            if (characterManager.Character != null)
            {
                if (chainLength >= this.ChainLengthTier4)
                {
                    var selected = characterManager.Character.Data.EncourageTexts4.Pick(RandomType.Default);
                    return (selected, 3);
                }

                if (chainLength >= this.ChainLengthTier3)
                {
                    var selected = characterManager.Character.Data.EncourageTexts3.Pick(RandomType.Default);
                    return (selected, 2);
                }

                if (chainLength >= this.ChainLengthTier2)
                {
                    var selected = characterManager.Character.Data.EncourageTexts2.Pick(RandomType.Default);
                    return (selected, 1);
                }

                if (chainLength >= this.ChainLengthTier1)
                {
                    var selected = characterManager.Character.Data.EncourageTexts1.Pick(RandomType.Default);
                    return (selected, 0);
                }
            }

            return (null, -1);
        }

        private void ClusterCollected(Cluster cluster)
        {
            // Only clusters collected by the user earn a reward, and nothing spawns while this
            // component is disabled.
            if (Enabled == false || cluster.ProviderType != ClusterProviderType.User)
            {
                return;
            }

            var reward = this.GetChainRewardForTiles(cluster.TilesInCluster);
            if (reward != null)
            {
                this.SpawnReward(reward.Reward, cluster, cluster.FirstTile);
            }
        }

        private void SpawnReward(string reward, Cluster baseCluster, Tile tileToReplace)
        {
            Level level = World.GetGlobalComponent<Level>();

            var tutorialManager = World.GetGlobalComponent<TutorialManager>();
            string forcedPowerUp = tutorialManager.CurrentTutorial?.GeneratablePowerUp;
            // A tutorial's GeneratablePowerUp replaces the earned reward name regardless of the
            // chain length.
            if (forcedPowerUp != null)
            {
                reward = forcedPowerUp;
            }

            var tileName = this.itemDataTable.GetFileName(reward);

            var newTile = level.TileSpawner.GenerateTileByTemplateOrTableName(tileName);

            var powerup = newTile.GetComponent<Powerup>();
            if (powerup != null)
            {
                powerup.Init(baseCluster);
            }

            var tile = newTile.GetComponent<Tile>();
            // The new tile takes the place of the given tile, which is the cluster's first tile
            // when called from ClusterCollected. Listeners, tracking and the network message are
            // notified only after this replacement.
            level.ReplaceTile(tile, tileToReplace);
            
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnRewardSpawned?.Invoke(tile);

            var oneLiner = World.GetGlobalComponent<OneLinerTracking>();
            oneLiner?.SpawnTile(tile);
            TypedNetworkMessage<string>.Send(ENetworkMessageType.GENERATE_REWARD_TILE, tile.Tag);
        }
    }
}
