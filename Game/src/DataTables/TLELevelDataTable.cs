/*
 * Loads the level list of one time-limited event from a per-event spreadsheet and links each level
 * to its reward pool, which lives in the global LevelDataTable. Load picks the file, and the
 * refresh that follows fills Levels and RewardPools, runs Validate and raises OnRefreshed. The
 * lookup methods read pools by name from LevelDataTable on each call, while ContainsTLEActionPoint
 * uses the map built at refresh.
 */
using Game.SideProgress.BattlePass;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.DataTables
{
    public class TLELevelData : LevelData, IBattlePassRewardData
    {
        public string BattlePassPremiumRewardPool { get; set; }
        public string BattlePassFreeRewardPool { get; set; }
        public string VisualSoftTutorial { get; set; }
        /// <summary>
        /// Levels of this kind spend the side progress event life currency instead of the base
        /// level's.
        /// </summary>
        public override CurrencyType LifeType => CurrencyType.SideProgressEventLife;
    }

    [Validated, Component("DataTables/TLELevelDataTable")]
    public class TLELevelDataTable : CrmTableComponent
    {
        private const string TableName = "TLELevels";

        public List<TLELevelData> Levels { get; private set; }

        public Dictionary<LevelData, List<RewardPoolData>> RewardPools { get; private set; }

        /// <summary>
        /// False when no database is loaded or when it lacks the "TLELevels" table.
        /// </summary>
        public bool IsInited => Database?.Tables.ContainsKey(TableName) ?? false;

        public event EventHandler OnRefreshed;

        /// <summary>
        /// For eventName "Spring" the path becomes "Design/TLELevels_Spring.xls". A
        /// FileNotFoundException from the setter is swallowed, so the result comes from IsInited:
        /// true only if the table exists afterwards.
        /// </summary>
        public bool Load(string eventName)
        {
            try
            {
                DatabasePath = $"Design/{TableName}_{eventName}.xls";
            }
            catch (System.IO.FileNotFoundException) { }
            return IsInited;
        }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();

            // With no database, Levels and RewardPools keep their earlier values and no event
            // fires.
            if (Database == null)
                return;

            Levels = GetTable<GenericListTable<TLELevelData>>(TableName).Table;
            RewardPools = new Dictionary<LevelData, List<RewardPoolData>>();

            var levelGlobalCmp = World.GetGlobalComponent<LevelDataTable>();
            // A level gets a map entry only if it names a pool and LevelDataTable has a loaded
            // database holding that table. The other levels stay absent, and
            // ContainsTLEActionPoint reads that as false.
            foreach (TLELevelData t in Levels)
            {
                if (!string.IsNullOrEmpty(t.RewardPool) && levelGlobalCmp?.Database != null && levelGlobalCmp.Database.Tables.ContainsKey(t.RewardPool))
                    RewardPools[t] = levelGlobalCmp.GetTable<GenericListTable<RewardPoolData>>(t.RewardPool).Table;
            }

            Validate();
            OnRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public IReadOnlyList<RewardPoolData> GetRewardPool(string rewardPool)
        {
            // This reads the table by name on each call and does not check that LevelDataTable is
            // present.
            var levelGlobalCmp = World.GetGlobalComponent<LevelDataTable>();
            return levelGlobalCmp.GetTable<GenericListTable<RewardPoolData>>(rewardPool).Table;
        }

        public IReadOnlyList<RewardPoolData> GetBattlePassReward(string battlePassReward)
        {
            var levelGlobalCmp = World.GetGlobalComponent<LevelDataTable>();
            return levelGlobalCmp.GetTable<GenericListTable<RewardPoolData>>(battlePassReward).Table;
        }

        public RewardPoolData GetFirstRewardFromPool(string rewardPool)
        {
            var levelGlobalCmp = World.GetGlobalComponent<LevelDataTable>();
            // Gives the default value when the pool table has no rows.
            return levelGlobalCmp.GetTable<GenericListTable<RewardPoolData>>(rewardPool).Table.FirstOrDefault();
        }

        /// <summary>
        /// True when any entry of the level's pool parses through RewardFacade to a reward whose Id
        /// equals the name of SideProgressActionPoint. Entries that parse to null are skipped.
        /// </summary>
        public bool ContainsTLEActionPoint(TLELevelData tleLevelData)
        {
            RewardPools.TryGetValue(tleLevelData, out List<RewardPoolData> rewardPoolData);
            if(rewardPoolData != null)
            {
                var rewardFacade = World.GetGlobalComponent<Game.Rewards.RewardFacade>();
                return rewardPoolData.Any((RewardPoolData rp) =>
                {
                    Rewards.IReward reward = rewardFacade.Parse(rp.Id);
                    return reward != null && reward.Id == CurrencyType.SideProgressActionPoint.ToString();
                });
            }
            return false;
        }

        private void Validate()
        {
            // Skipped until LevelDataTable has loaded, because pool names are checked against its
            // tables.
            if(World.GetGlobalComponent<LevelDataTable>()?.Database == null)
				return;

			LevelDataTable levelGlobal = World.GetGlobalComponent<LevelDataTable>();
			foreach (TLELevelData t in Levels)
            {
                if(!string.IsNullOrEmpty(t.RewardPool))
				{
					if (!levelGlobal.Database.Tables.ContainsKey(t.RewardPool))
					{
					}
				}

				if (!string.IsNullOrEmpty(t.BattlePassPremiumRewardPool))
				{
					if (!levelGlobal.Database.Tables.ContainsKey(t.BattlePassPremiumRewardPool))
					{
					}
				}
			}
        }
    }
}
