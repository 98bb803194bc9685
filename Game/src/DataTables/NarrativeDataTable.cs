/*
 * Serves narrative step tables by id, loading each from the database on first request and caching
 * it. A refresh reloads every id already cached and drops ids whose table no longer exists. Both
 * lookup methods return null for empty or unknown ids.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables
{
    [Component("DataTables/NarrativeDataTable", true)]
    public class NarrativeDataTable : CrmTableComponent, IFastAccess
    {
        //
        // Public
        //

        public NarrativeTable GetNarrativeTable(string narrativeId)
        {
            NarrativeTable narrativeTable = null;

            if (narrativeId != null)
            {
                narrativeTable = TryGetNarrativeTable(narrativeId);
            }

            return narrativeTable;
        }

        public NarrativeTable TryGetNarrativeTable(string narrativeId)
        {
            NarrativeTable narrativeTable = null;

            if (!string.IsNullOrEmpty(narrativeId))
            {
                // try fetching from cache
                NarrativeTable cachedTable;
                // Cached tables are served even when no database is loaded.
                if (tables.TryGetValue(narrativeId, out cachedTable))
                {
                    narrativeTable = cachedTable;
                }
                else if (Database != null && IsValidTable(narrativeId))
                {
                    // load new table and cache it
                    var newTable = LoadTable(narrativeId);
                    // Only existing tables are cached, so an unknown id is checked against the
                    // database again on every call.
                    tables[narrativeId] = newTable;
                    narrativeTable = newTable;
                }
            }

            return narrativeTable;
        }


        //
        // CrmTableComponent Overrides
        //

        protected override void OnTableRefreshed()
        {
            // With no database, the cache keeps its old tables.
            if (Database != null)
            {
                // update cached tables

                var cachedTableIds = tables.Keys.ToArray();

                // clear cached tables; we will reload them
                tables.Clear();

                // The ids are copied before Clear, since clearing would empty Keys.
                foreach (var tableId in cachedTableIds)
                {
                    var table = LoadTable(tableId);
                    // Ids whose table has disappeared are dropped instead of being cached as null.
                    if (table != null)
                    {
                        tables[tableId] = table;
                    }
                }
            }
        }


        //
        // Private
        //

        private NarrativeTable LoadTable(string narrativeId)
        {
            if (IsValidTable(narrativeId))
            {
                var content = GetTable<GenericListTable<NarrativeStep>>(narrativeId).Table;
                return new NarrativeTable(narrativeId, content);
            }

            return null;
        }

        private bool IsValidTable(string narrativeId)
        {
            return Database.Tables.ContainsKey(narrativeId);
        }


        /// <summary>
        /// Maps narrative id to its loaded table. It is shared by the lookups and the refresh.
        /// </summary>
        [FastToken]
        private readonly Dictionary<string, NarrativeTable> tables = new Dictionary<string, NarrativeTable>();
    }
}
