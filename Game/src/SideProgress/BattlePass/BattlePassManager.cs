/*
 * Holds a battle pass's tiers, fills them with free and premium rewards and unlocks them up to a
 * level. Purchase state and the two claim counters live in save data that is fetched through a
 * getter on every access. Each filled tier gets claim callbacks that raise the matching counter
 * and send the tier index over the network. UnlockTiersUntil passes the current purchase state and
 * counters to each tier it unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Rewards;
using Game.SaveData;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.SideProgress.BattlePass
{
    public class BattlePassManager : IBattlePassManager
    {
        public bool IsPurchased
        {
            get { return SaveData.IsBattlePassPurchased; }
            set { SaveData.IsBattlePassPurchased = value; }
        }

        public int FreeRewardClaimLevel
        {
            get { return SaveData.FreeRewardClaimLevel; }
            set { SaveData.FreeRewardClaimLevel = value; }
        }

        public int ExtraRewardClaimLevel
        {
            get { return SaveData.ExtraRewardClaimLevel; }
            set { SaveData.ExtraRewardClaimLevel = value; }
        }

        public IEnumerable<Tier> Tiers { get; private set; }
        /// <summary>
        /// Evaluated lazily on each access: both rewards of unlocked tiers that are in the Unlocked
        /// state.
        /// </summary>
        public IEnumerable<Reward> UnclaimedRewards => Tiers
            .Where(t => t.IsUnlocked)
            .SelectMany(t => new Reward[] { t.FreeReward, t.ExtraReward })
            .Where(r => r.State == RewardState.Unlocked);

        protected readonly Func<SideProgressEventSaveData.BattlePassData> saveDataGetter;
        /// <summary>
        /// The getter runs on every access, so reads and writes always hit whatever save object it
        /// returns at that moment.
        /// </summary>
        protected SideProgressEventSaveData.BattlePassData SaveData => saveDataGetter();

        protected readonly PlayerSaveStorage playerSaveStorage;
        protected TLELevelDataTable tleLevelDataTable => GameApplication.Instance.World.GetGlobalComponent<TLELevelDataTable>();

        public BattlePassManager(Func<SideProgressEventSaveData.BattlePassData> saveDataGetter, PlayerSaveStorage playerSaveStorage, int size = 30)
        {
            this.saveDataGetter = saveDataGetter ?? throw new ArgumentNullException(nameof(saveDataGetter));
            this.playerSaveStorage = playerSaveStorage ?? throw new ArgumentNullException(nameof(playerSaveStorage));

            // Creates size + 1 tiers indexed 0 to size, so the default of 30 gives 31 tiers.
            Tiers = Enumerable.Range(0, size + 1).Select((i) => new Tier(i)).ToList();
        }

        public void FillBattlePass(List<QuantifiedReward> rewardData)
        {
            if (rewardData == null)
            {
                return;
            }

            // Entries are read in pairs, free then premium, into tier i / 2. With 5 entries, tiers
            // 0 and 1 are filled and the fifth entry is ignored.
            for (int i = 0; i < rewardData.Count() - 1; i += 2)
            {
                FillTier(rewardData[i], rewardData[i + 1], i / 2, false);
            }
        }

        public void FillBattlePass(IEnumerable<IBattlePassRewardData> rewardData)
        {
            if (rewardData == null)
            {
                return;
            }

            // Each entry fills the tier at its LevelOrder, which must lie within 0 to size or
            // ElementAt throws.
            foreach (var data in rewardData)
            {
                var isPhotoReward = false;
                if (data is TLELevelData levelData)
                {
                    // Only TLELevelData entries whose level contains a TLE action point are
                    // flagged as photo rewards.
                    isPhotoReward = tleLevelDataTable.ContainsTLEActionPoint(levelData);
                }

                // Each track takes the first reward from its pool in the level data table.
                var freeReward = QuantifiedReward.Convert(tleLevelDataTable.GetFirstRewardFromPool(data.BattlePassFreeRewardPool));
                var extraReward = QuantifiedReward.Convert(tleLevelDataTable.GetFirstRewardFromPool(data.BattlePassPremiumRewardPool));

                FillTier(freeReward, extraReward, data.LevelOrder, isPhotoReward);
            }
        }

        private void FillTier(QuantifiedReward free, QuantifiedReward extra, int index, bool isPhotoReward = false)
        {
            Tier tier = Tiers.ElementAt(index);
            tier.IsPhotoReward = isPhotoReward;
            tier.FreeReward.QuantifiedReward = free;
            // The callbacks capture this tier's index. A claim raises the track's claim counter
            // and sends that index with the matching message type.
            tier.FreeReward.ClaimPressed = () =>
            {
                FreeRewardClaimLevel++;
                TypedNetworkMessage<long>.Send(ENetworkMessageType.CLAIM_SPE_BATTLEPASS_FREE_REWARD, (long)index, 0);
            };
            tier.ExtraReward.QuantifiedReward = extra;
            tier.ExtraReward.ClaimPressed = () =>
            {
                ExtraRewardClaimLevel++;
                TypedNetworkMessage<long>.Send(ENetworkMessageType.CLAIM_SPE_BATTLEPASS_PREMIUM_REWARD, (long)index, 0);
            };
        }

        public void UnlockTiersUntil(int tierLevel)
        {
            // Take(tierLevel + 1) covers tiers 0 through tierLevel, so 3 unlocks four tiers and -1
            // unlocks none.
            IEnumerable<Tier> tiersToUnlock = Tiers.Take(tierLevel + 1);
            tiersToUnlock.ForEach(tier => tier.Unlock(IsPurchased, FreeRewardClaimLevel, ExtraRewardClaimLevel));
        }
    }
}
