/*
 * Gathers every quest table into one lookup from quest Id to QuestData. When the class loads, it
 * scans the application assemblies for each non-abstract type inheriting QuestData. On each
 * refresh, it calls the generic LoadQuestTable for each found type through reflection, then merges
 * the per-type dictionaries into one. The merged dictionary goes to Validate and only then
 * replaces the stored one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.DataTables.Quests;
using Game.Utils;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Game.DataTables
{
    [Component("DataTables/QuestsDataTable", false)]
    public class QuestsDataTable : CrmTableComponent, IFastAccess
    {
        //
        // Public
        //

        public static System.Type[] questDataTypes = 
            MoreReflection.GetApplicationAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && t.InheritsFrom(typeof(QuestData)))
                .ToArray();

        /// <summary>
        /// Null until the first refresh completes.
        /// </summary>
        public IReadOnlyDictionary<string, QuestData> Quests 
        {
            get
            {
                return quests;
            }
        }
        

        //
        // CrmTableComponent Overrides
        //

        protected override void OnTableRefreshed()
        {
            // load all quests in separate tables
            var quests = questDataTypes
                .SelectMany(t => LoadQuestTableGeneric(t))
                .ToDictionary(q => q.Key, q => q.Value);

            Validate(quests);

            // Assigned last, so a load or merge that throws keeps the previous quests. For
            // example, a quest Id repeated within or across tables makes ToDictionary throw.
            this.quests = quests;
        }


        //
        // Private
        //

        private Dictionary<string, QuestData> LoadQuestTableGeneric(System.Type questDataType)
        {
            // use reflection to call LoadQuestTable<TQuestData>
            var getMethod = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Single(m => m.Name == "LoadQuestTable");
            // Binds the scanned type as TQuestData. The Single call above throws if the class has
            // zero or several non-public instance methods named LoadQuestTable.
            var getGenericMethod = getMethod.MakeGenericMethod(questDataType);
            var table = (Dictionary<string, QuestData>)getGenericMethod.Invoke(this, null);
            return table;
        }

        private Dictionary<string, QuestData> LoadQuestTable<TQuestData>()
            where TQuestData : QuestData
        {
            // determine table name
            var questDataTypeName = typeof(TQuestData).Name;
            // Drops the length of the "QuestData" suffix: a type named DailyQuestData reads the
            // table DailyQuest. A type name shorter than the suffix makes Substring throw.
            var tableName = questDataTypeName.Substring(0, questDataTypeName.Length - nameof(QuestData).Length);

            // load the actual table
            var table = GetTable<GenericListTable<TQuestData>>(tableName).Table;

            // cast values to QuestData
            return table.ToDictionary(x => x.Id, x => (QuestData)x);
        }

        private void Validate(Dictionary<string, QuestData> quests) { }


        [FastToken]
        private Dictionary<string, QuestData> quests;
    }
}
