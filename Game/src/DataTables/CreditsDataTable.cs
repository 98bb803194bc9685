/*
 * Reads the CreditsMeta list table into CreditsData rows, each with an Id, an Order and a
 * FormatType, and exposes them read-only as Credits.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;
using Ixtarex.Aspects;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine;

namespace Game.DataTables
{
    public class CreditsData : GenericElement<string>
    {
        public string Id { get; set; }
        public int Order { get; set; }
        public string FormatType { get; set; }
    }

    [Component("DataTables/CreditsDataTable", true)]
    public class CreditsDataTable : CrmTableComponent, IFastAccess
    {
        public IReadOnlyList<CreditsData> Credits { get; private set; }

        protected override void OnTableRefreshed()
        {
            // With no database the refresh leaves Credits as it was, which is null before the
            // first load.
            if (Database == null) return;
            Credits = GetTable<GenericListTable<CreditsData>>("CreditsMeta").Table;
        }
    }
}
