/*
 * Holds special item generator rows and hands out a whole named list on request, passing it
 * through Validate before returning it. Each row pairs a generation order and item ID with ball
 * and on-board bounds and a generation rule.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;

namespace Game.DataTables
{
    public class SpecialItemGeneratorData
    {
        public ItemGenerationOrder GenerationOrder { get; set; }
        public string ItemID { get; set; }
        public int MinBall { get; set; }
        public int MaxBall { get; set; }
        /// <summary>
        /// Rows start with MinOnBoard at -1 and MaxOnBoard at 0 unless a value is assigned.
        /// </summary>
        public int MinOnBoard { get; set; } = -1;
        public int MaxOnBoard { get; set; } = 0;

        public ItemGenerationRule GenerationRule { get; set; }
    }

    [Validated, Component("DataTables/SpecialItemGeneratorData")]
    public class SpecialItemGeneratorDataTable : CrmTableComponent
    {
        private void Validate(IReadOnlyList<SpecialItemGeneratorData> data)
        {
            GenericTable<string, ItemData> table = GetTable<GenericTable<string, ItemData>>("ItemTemplates");

            foreach (SpecialItemGeneratorData itemgeneratordata in data)
            {
            }
        }

        /// <summary>
        /// Looks up the list table by the caller's name, so one component serves several generator
        /// tables. Validate runs on every call, before the list is returned.
        /// </summary>
        public IReadOnlyList<SpecialItemGeneratorData> GetData(string tableName)
        {
            var t = GetTable<GenericListTable<SpecialItemGeneratorData>>(tableName);
            var retVal = t.Table;

            Validate(retVal);
            return retVal;
        }
    }
}
