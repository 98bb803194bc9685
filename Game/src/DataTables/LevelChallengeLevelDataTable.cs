/*
 * Loads a per-event level list from a workbook named after the event and notifies listeners once
 * its "TLELevels" table has been read. Load points DatabasePath at that workbook and swallows a
 * missing-file error. It reports success through IsInited, which checks that the table is present.
 */
using Ixtarex.CaptainPlanet;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    public class LevelChallengeLevelData : LevelData
    {
        public string VisualSoftTutorial { get; set; }
        /// <summary>
        /// Challenge levels consume a separate life currency instead of the default one.
        /// </summary>
        public override CurrencyType LifeType => CurrencyType.LevelChallengeLife;
    }
    [ComponentSystem]
    public class LevelChallengeLevelDataTable : CrmTableComponent
    {
        private const string tableName = "TLELevels";
        public List<LevelChallengeLevelData> Levels { get; private set; }
        /// <summary>
        /// Yields false while no database is loaded.
        /// </summary>
        public bool IsInited => Database?.Tables.ContainsKey(tableName) ?? false;

        public event EventHandler OnRefreshed;

        public bool Load(string eventName)
        {
            // For eventName "Spring" this gives "Design/Spring.xls".
            string databasePath = "Design/" + eventName + ".xls";

            try
            {
                DatabasePath = databasePath;
            }
            catch (System.IO.FileNotFoundException e)
            {
                // ignored
            }

            return IsInited;
        }
        
        protected override void OnTableRefreshed()
        {
            base.OnTableRefreshed();

            if (Database == null)
                return;

            // Listeners are notified only after Levels is replaced. With no database, nothing
            // fires.
            Levels = GetTable<GenericListTable<LevelChallengeLevelData>>(tableName).Table;
            OnRefreshed?.Invoke(this, EventArgs.Empty);
        }
    }
}
