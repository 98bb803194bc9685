/*
 * Loads the level list, the post-progress patterns and the reward pool tables from
 * "Design/Levels.xls". Tutorial variants then replace levels according to an A/B version. On
 * refresh, a "Tutorial_" sheet for the version (e.g. "Tutorial_A") overwrites levels with the same
 * LevelOrder. Reward pools are then attached per level, and version B prefers a "_B"-suffixed pool
 * when one exists. Levels whose post-progress category appears in some pattern are grouped by
 * category, and each pattern's reward pool is keyed by pattern Id. InitLevels sets the version
 * later and reapplies overrides without reloading the workbook.
 */
using System;
using System.Linq;
using Ixtarex.CaptainPlanet;
using System.Collections.Generic;
using System.IO;
using Game.Components;
using Game.Rewards;
using Game.Tutorials;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Sequences;

namespace Game.DataTables
{
    public class LevelData : GenericElement<string>
    {
        public string Id { get; set; }
        public int LevelOrder { get; set; }
        public string Name { get; set; }
        public string TopScene { get; set; }
        public string RewardPool { get; set; }
        public int TrackingID { get; set; }
        public int LevelVersion { get; set; }
        public string PostProgressCategory { get; set; }
        /// <summary>
        /// Levels use the regular life currency unless a subclass overrides this.
        /// </summary>
        public virtual CurrencyType LifeType => CurrencyType.Life;
    }

    public class PostProgressPatternData : GenericElement<string>
    {
        public string Id { get; set; }
        public string Category { get; set; }
        public string RewardPool { get; set; }
    }

    public class RewardPoolData : GenericElement<string>
    {
        public string Id { get; set; }
        public int Amount { get; set; }
    }
    
    [Component("DataTables/LevelDataTable", true)]
    public class LevelDataTable : CrmTableComponent
    {
        /// <summary>
        /// Original list of levels. Do not use outside this class, unless you really know what you're doing
        /// </summary>
        public List<LevelData> Levels { get; private set; }

        public List<PostProgressPatternData> PostProgressPatterns { get; private set; }
        
        /// <summary>
        /// Levels with tutorial changes.
        /// </summary>
        public List<LevelData> OverriddenLevels { get; private set; }
        
        /// <summary>
        /// Keyed by level objects. ActionPointCount looks up pools with whatever level objects it
        /// is given.
        /// </summary>
        public Dictionary<LevelData, List<RewardPoolData>> RewardPools { get; private set; }
        public Dictionary<string, List<LevelData>> PostProgressLevels { get; private set; }
        public Dictionary<string, List<RewardPoolData>> PostProgressRewardPools { get; private set; }

        /// <summary>
        /// Stays null until InitLevels sets it. While null, the version saved by the tutorial
        /// manager is used.
        /// </summary>
        private TutorialABTestVersion? tutorialVersion;

        public event EventHandler OnRefreshed;

        public override void OnStart()
        {
        }

        /// <summary>
        /// Any FileNotFoundException raised while assigning the path is swallowed.
        /// </summary>
        public void Reload()
        {
            try
            {
                DatabasePath = "Design/Levels.xls";
            }
            catch (FileNotFoundException e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns null both for an unknown id and for a level whose LevelOrder is 0, so order 0
        /// counts as having no order.
        /// </summary>
        public int? IdToLevelOrder(string id)
        {
            var levelData = Levels.Find(level => level.Id == id);
            if (levelData == null)
            {
                return null;
            }

            int levelOrder = levelData.LevelOrder;
            if (levelOrder == 0)
            {
                return null;
            }
            
            return levelOrder;
        }

        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();

            if (Database == null)
                return;
            
            Levels = GetTable<GenericListTable<LevelData>>("Levels").Table;
            // These dictionaries are recreated on each refresh so entries from a previous load
            // don't survive.
            RewardPools = new Dictionary<LevelData, List<RewardPoolData>>();

            PostProgressPatterns = GetTable<GenericListTable<PostProgressPatternData>>("PostProgressPattern").Table;
            PostProgressLevels = new Dictionary<string, List<LevelData>>();
            PostProgressRewardPools = new Dictionary<string, List<RewardPoolData>>();
             
            // Overrides run before the loop so that reward pools and post-progress groups are
            // built from the tutorial levels that replaced the originals.
            OverrideLevels();
            
            foreach (LevelData level in Levels)
            {
                if (!string.IsNullOrEmpty(level.RewardPool))
                {
                    // Existence is checked under the base pool name. GetRewardPoolName then only
                    // switches to the "_B" variant if that table also exists.
                    if (Database.Tables.ContainsKey(level.RewardPool))
                    {
                        string poolName = GetRewardPoolName(level);
                        RewardPools[level] = GetTable<GenericListTable<RewardPoolData>>(poolName).Table;
                    }
                }
                
                if (!string.IsNullOrEmpty(level.PostProgressCategory))
                {
                    // Only categories used by at least one pattern are grouped. A level with any
                    // other category is left out of PostProgressLevels.
                    if (PostProgressPatterns.Any(p => p.Category == level.PostProgressCategory))
                    {
                        if (!PostProgressLevels.ContainsKey(level.PostProgressCategory))
                        {
                            PostProgressLevels.Add(level.PostProgressCategory, new List<LevelData>());
                        }
                        
                        PostProgressLevels[level.PostProgressCategory].Add(level);
                    }
                }
            }

            foreach (var item in PostProgressPatterns)
            {
                if (!string.IsNullOrEmpty(item.RewardPool))
                {
                    if (Database.Tables.ContainsKey(item.RewardPool))
                    {
                        // Keyed by pattern Id, not category. A later pattern with the same Id
                        // overwrites an earlier one.
                        PostProgressRewardPools[item.Id] = GetTable<GenericListTable<RewardPoolData>>(item.RewardPool).Table;
                    }
                }
            }

            
            Validate();
            
            OnRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public void OverrideLevels()
        {
            // Falls back to A when neither the field nor the save data supplies a version.
            TutorialABTestVersion version = GetTutorialVersion() ?? TutorialABTestVersion.A;
            string tutorialLevelsTable = $"Tutorial_{version}";

            OverriddenLevels = GetTable<GenericListTable<LevelData>>(tutorialLevelsTable).Table;

            OverriddenLevels.ForEach(OverrideLevel);
        }

        private void OverrideLevel(LevelData overriddenLevel)
        {
            // Replaces the first level with the same LevelOrder, so a tutorial level of order 3
            // takes the slot of the order-3 level. An override with no match is ignored.
            int index = Levels.FindIndex(l => l.LevelOrder == overriddenLevel.LevelOrder);

            if (index >= 0)
            {
                Levels[index] = overriddenLevel;
            }
        }

        private TutorialABTestVersion? GetTutorialVersion()
        {
            // Prefers the tutorialVersion field set by InitLevels, else reads the saved version.
            var tutorialManager = World.GetGlobalComponent<TutorialManager>();
            return tutorialVersion ?? tutorialManager.SaveData.ABVersion;
        }

        private string GetRewardPoolName(LevelData level)
        {
            var tutorialVersion = GetTutorialVersion();

            // For RewardPool "Pool1" under version B, this gives "Pool1_B" if that table exists
            // and "Pool1" otherwise.
            if (tutorialVersion == TutorialABTestVersion.B)
            {
                string name = level.RewardPool + "_B";

                return Database.Tables.ContainsKey(name) ? name : level.RewardPool;
            }

            return level.RewardPool;
        }

        public int ActionPointCount(IEnumerable<LevelData> levels)
        {
            int count = 0;

            RewardFacade rewardFacade = World.GetGlobalComponent<RewardFacade>();
            foreach (LevelData level in levels)
            {
                // Levels without a pool add nothing. The count is of pool entries whose id parses
                // to an ActionPoint currency, not of their Amount, so a pool with two such entries
                // adds 2.
                RewardPools.TryGetValue(level, out List<RewardPoolData> rewardPool);
                if (rewardPool != null)
                {
                    count += rewardPool.Count(r => rewardFacade.Parse(r.Id) is Currency c && c.Type == CurrencyType.ActionPoint);
                }
            }

            return count;
        }

        private void Validate()
        {
        }

        /// <param name="tutorialVersion">
        /// <list type="bullet">
        /// <item>
        /// <term><c>null</c></term>
        /// <description>Tutorial is not running</description>
        /// </item>
        /// <item>
        /// <term><c><see cref="TutorialABTestVersion.A"/></c></term>
        /// <description>Part of tutorial version A</description>
        /// </item>
        /// <item>
        /// <term><c><see cref="TutorialABTestVersion.B"/></c></term>
        /// <description>Part of tutorial version B</description>
        /// </item>
        /// </list>
        /// </param>
        public void InitLevels(TutorialABTestVersion? tutorialVersion)
        {
            // Stored before OverrideLevels so that GetTutorialVersion picks up the new value.
            this.tutorialVersion = tutorialVersion;
            /* Table is refreshed on startup, so we don't need to do anything if model is not loaded yet. */
            if (Levels != null)
            {
                // Overrides are applied onto the already loaded Levels. RewardPools entries for
                // the levels they replace are left in place.
                OverrideLevels();
                foreach (LevelData level in OverriddenLevels)
                {
                    // Checks the base pool name, while the table actually read is the
                    // version-resolved name.
                    if (!string.IsNullOrEmpty(level.RewardPool) && Database.Tables.ContainsKey(level.RewardPool))
                    {
                        RewardPools[level] = GetTable<GenericListTable<RewardPoolData>>(GetRewardPoolName(level)).Table;
                    }
                }
            }
        }

        public void RefreshLevelData()
        {
            // Reloads this workbook, then has the TLELevelDataTable component load the active
            // event named in TLEConfigDataTable.
            Reload();
            TLEConfigDataTable configDatatable = World.GetGlobalComponent<TLEConfigDataTable>();
            var levelsDataTable = World.GetGlobalComponent<TLELevelDataTable>();
            levelsDataTable.Load(configDatatable.TLEConfig.TLEActiveEventName);
        }
    }
}
