/*
 * Returns the weighted string entries of a named weight table. The null-conditional gives null
 * instead of throwing when GetTable yields null.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;

namespace Game.DataTables
{
    [Validated, Component("DataTables/TileGenerationWeight")]
    public class TileGenerationWeightDataTable : CrmTableComponent
    {
        public IReadOnlyList<WeightedElement<string>> GetTileWeights(string tableName)
        {
            return GetTable<GenericListTable<WeightedElement<string>>>(tableName)?.Table;
        }
    }
}
