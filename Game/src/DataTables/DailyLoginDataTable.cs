/*
 * Assembles the daily login reward calendar. The DailyRewardsWeekOrder table lists, in order, the
 * names of per-week tables. Each week's day rows name reward pool tables, which are attached to
 * those rows. OnTableRefreshed rebuilds DailyRewardsWeek as one list of day rows per week, then
 * raises OnRefreshed, which fires even when no database is loaded. GetRewardPoolData looks up any
 * reward pool table by name on demand.
 */
using System;
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine;

namespace Game.DataTables
{
    public class DailyRewardsWeekOrder
    {
        public string WeekReward { get; set; }
    }

    public class DailyRewardsWeek
    {
        public string Reward { get; set; }
        public string AltReward { get; set; }
        public List<RewardPoolData> RewardPoolData { get; set; } = new List<RewardPoolData>();
        public List<RewardPoolData> AltRewardPoolData { get; set; } = new List<RewardPoolData>();
        public string Help { get; set; }
    }

    [Component("DataTables/DailyLoginDataTable", true)]
    public class DailyLoginDataTable : CrmTableComponent, IFastAccess
    {
        public List<List<DailyRewardsWeek>> DailyRewardsWeek { get; private set; }

        public event Action OnRefreshed;

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();
            if (Database != null)
            {
                var rewardsWeekOrder = GetTable<GenericListTable<DailyRewardsWeekOrder>>("DailyRewardsWeekOrder").Table;
                DailyRewardsWeek = new List<List<Game.DataTables.DailyRewardsWeek>>();
                foreach (var dailyRewardsWeekOrder in rewardsWeekOrder)
                {
                    // Week tables missing from the database are skipped, so later weeks shift
                    // down. For example, if the second of three names is missing, the third week
                    // ends up at index 1.
                    if (Database.Tables.ContainsKey(dailyRewardsWeekOrder.WeekReward))
                    {
                        var dailyRewardsWeek = GetTable<GenericListTable<Game.DataTables.DailyRewardsWeek>>(dailyRewardsWeekOrder.WeekReward).Table;
                        DailyRewardsWeek.Add(dailyRewardsWeek);
                        foreach (var item in dailyRewardsWeek)
                        {
                            // A Reward or AltReward that names no table leaves that pool list
                            // untouched, so a day may have rewards in only one of the two lists.
                            if (Database.Tables.ContainsKey(item.Reward))
                            {
                                var rewardPoolData = GetTable<GenericListTable<RewardPoolData>>(item.Reward).Table;
                                item.RewardPoolData = rewardPoolData;
                            }

                            if (Database.Tables.ContainsKey(item.AltReward))
                            {
                                var altRewardPoolData = GetTable<GenericListTable<RewardPoolData>>(item.AltReward).Table;
                                item.AltRewardPoolData = altRewardPoolData;
                            }
                        }
                    }
                }
            }

            OnRefreshed?.Invoke();
        }

        /// <summary>
        /// Returns null rather than an empty list when no table has that name.
        /// </summary>
        public IReadOnlyList<RewardPoolData> GetRewardPoolData(string rewardPoolTable)
        {
            IReadOnlyList<RewardPoolData> dailyReward = null;

            if (Database.Tables.ContainsKey(rewardPoolTable))
            {
                dailyReward = GetTable<GenericListTable<RewardPoolData>>(rewardPoolTable).Table;
            }

            return dailyReward;
        }
    }
}
