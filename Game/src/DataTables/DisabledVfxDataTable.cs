/*
 * On every refresh that has a database, loads the DisabledVfxPool table into Items, a dictionary
 * from each entry's Id to its DisabledVfxData and vfxCategory number.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine;

namespace Game.DataTables
{
    public class DisabledVfxData : GenericElement<string>
    {
        public string Id { get; set; }

        public int vfxCategory  {get; set;}
    }

    [Component("DataTables/DisabledVfxDataTable", true)]
    public class DisabledVfxDataTable : CrmTableComponent, IFastAccess
    {
        public Dictionary<string, DisabledVfxData> Items { get; private set; }

        protected override void OnTableRefreshed()
        {
            // Without a database, the previous Items stays, which is null before the first load.
            if (Database == null) return;

            Items = GetTable<GenericTable<string, DisabledVfxData>>("DisabledVfxPool").Table;

            Validate();
        }

        private void Validate()
        {
        }
    }
}
