/*
 * Loads the "QuestsChains" table into a dictionary of chain rows keyed by string and exposes it as
 * QuestsChainsData.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.DataTables.Quests;
using Game.Utils;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    [Component("DataTables/QuestsChainsDataTable", false)]
    public class QuestsChainsDataTable : CrmTableComponent, IFastAccess
    {
        public Dictionary<string, QuestChainData> QuestsChainsData { get; private set; }

        protected override void OnTableRefreshed()
        {
            // With no database, the previous dictionary, or null before the first load, stays in
            // place.
            if (this.Database == null)
                return;

            var questChainsTable = GetTable<GenericTable<string, QuestChainData>>("QuestsChains");
            QuestsChainsData = questChainsTable.Table;
        }
    }
}
